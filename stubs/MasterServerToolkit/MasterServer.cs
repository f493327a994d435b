// Stand-in for MasterServerToolkit's client API and master server (MasterServerToolkit.MasterServer), for the game's code only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using FishNet.Connection;
using FishNet.Transporting;
using MasterServerToolkit.Networking;
using MasterServerToolkit.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace MasterServerToolkit.MasterServer
{
    /// <summary>
    /// The client API and, in this process, the master itself: its rooms and the room this player is in.
    /// </summary>
    public static class Mst
    {
        internal static bool Connected;
        internal static readonly List<GameInfoPacket> Rooms = new List<GameInfoPacket>();
        internal static GameInfoPacket Joined;
        private static int _lastId;

        static Mst() => Stubs.Engine.OnReset += () =>
        {
            Connected = Client.Auth.IsSignedIn = false;
            Rooms.Clear();
            Joined = null;
            _lastId = 0;
            SceneManager.sceneLoaded -= OnRoomLoaded;
        };

        public static class Client
        {
            public static class Auth
            {
                public static bool IsSignedIn { get; internal set; }
            }

            /// <summary>Answers at once, with copies of the listed rooms; none while not connected.</summary>
            public static class Matchmaker
            {
                public static void FindGames(Action<List<GameInfoPacket>> callback) => FindGames(new MstProperties(), callback);

                /// <summary>Rooms whose properties hold every pair of the filter.</summary>
                public static void FindGames(MstProperties filter, Action<List<GameInfoPacket>> callback) =>
                    callback(Rooms.Where(r => Connected && filter.All(p => r.Properties.AsString(p.Key, null) == p.Value))
                        .Select(r => r.Copy()).ToList());
            }
        }

        public static class Args
        {
            public static class Names
            {
                public const string RoomName = "-mstRoomName";
                public const string RoomMaxConnections = "-mstRoomMaxConnections";
                public const string RoomPassword = "-mstRoomPassword";
                public const string MapName = "-mstMapName";
                public const string MatchType = "-mstMatchType";
            }
        }

        internal static void Register(MstProperties options)
        {
            var room = new GameInfoPacket
            {
                Id = ++_lastId,
                Name = options.AsString(Args.Names.RoomName),
                MaxPlayers = options.AsInt(Args.Names.RoomMaxConnections),
                Properties = options
            };
            Rooms.Add(room);
            Debug.Log($"Master: room \"{room.Name}\" registered");
        }

        /// <summary>Remembers the room, loads "Room"; once loaded, starts the FishNet server and local client.</summary>
        internal static void Join(GameInfoPacket room)
        {
            Joined = room;
            SceneManager.sceneLoaded += OnRoomLoaded;
            SceneManager.LoadScene("Room");
        }

        private static void OnRoomLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name != "Room") return;
            SceneManager.sceneLoaded -= OnRoomLoaded;
            var manager = InstanceFinder.NetworkManager;
            if (manager != null)
            {
                manager.ServerManager.OnRemoteConnectionState += CountPlayer;
                manager.ServerManager.StartConnection();
                manager.ClientManager.StartConnection();
            }
            Debug.Log($"Master: joined room \"{Joined.Name}\" ({Joined.OnlinePlayers}/{Joined.MaxPlayers})");
        }

        /// <summary>The room counts every client that joins or leaves its server: the local player and the simulated ones.</summary>
        private static void CountPlayer(NetworkConnection conn, RemoteConnectionStateArgs args)
        {
            if (Joined != null)
                Joined.OnlinePlayers += args.ConnectionState == RemoteConnectionState.Started ? 1 : -1;
        }

        /// <summary>Stops the local client and the server (the count drops with them; an empty room is unlisted), loads "Client".</summary>
        internal static void Leave()
        {
            if (Joined == null) return;
            var manager = InstanceFinder.NetworkManager;
            if (manager != null)
            {
                manager.ClientManager.StopConnection();
                manager.ServerManager.StopConnection(true);
                manager.ServerManager.OnRemoteConnectionState -= CountPlayer;
            }
            if (Joined.OnlinePlayers <= 0) Rooms.Remove(Joined);
            Debug.Log($"Master: left room \"{Joined.Name}\"");
            Joined = null;
            SceneManager.LoadScene("Client");
        }
    }

    public class GameInfoPacket
    {
        public int Id;
        public string Name;
        public int OnlinePlayers;
        public int MaxPlayers;
        public MstProperties Properties = new MstProperties();

        internal GameInfoPacket Copy() => (GameInfoPacket)MemberwiseClone();
    }

    /// <summary>String key/value options; values are kept as text.</summary>
    public class MstProperties : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public void Add(string key, string value) => _values[key] = value;
        public void Add(string key, int value) => _values[key] = value.ToString();
        public string AsString(string key, string defValue = "") => _values.TryGetValue(key, out var v) ? v : defValue;
        public int AsInt(string key, int defValue = 0) => int.TryParse(AsString(key, null), out var v) ? v : defValue;

        public T AsEnum<T>(string key, T defValue = default) where T : struct, Enum =>
            Enum.TryParse(AsString(key, null), out T v) ? v : defValue;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ClientToMasterConnector : SingletonBehaviour<ClientToMasterConnector>
    {
        public UnityEvent OnConnectedEvent = new UnityEvent();
        public UnityEvent OnFailedConnectEvent = new UnityEvent();

        /// <summary>Connects on a later frame; fails when the start's --no-master has the master down.</summary>
        public void Connect() => MstTimer.WaitForSeconds(0f, () =>
        {
            Mst.Connected = !Stubs.Settings.NoMaster;
            Debug.Log(Mst.Connected ? "Master: connected" : "Master: connection failed");
            (Mst.Connected ? OnConnectedEvent : OnFailedConnectEvent).Invoke();
        });
    }

    /// <summary>The room scene's server side: serves the options of the room this process runs.</summary>
    public class RoomServerManager : MonoBehaviour
    {
        public MstProperties RoomOptions => Mst.Joined?.Properties ?? new MstProperties();
    }
}
