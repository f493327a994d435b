// Stand-in for MasterServerToolkit's client behaviours (MasterServerToolkit.Bridges), for the game's code only.
using System;
using MasterServerToolkit.MasterServer;
using MasterServerToolkit.Utils;
using UnityEngine;
using UnityEngine.Events;

namespace MasterServerToolkit.Bridges
{
    public class AuthBehaviour : SingletonBehaviour<AuthBehaviour>
    {
        /// <summary>
        /// Signs in at once, with no request; MST's AuthBehaviour asks the master and learns the
        /// result later.
        /// </summary>
        public void SignInAsGuest()
        {
            Mst.Client.Auth.IsSignedIn = Mst.Connected;
            Debug.Log(Mst.Connected ? "Master: signed in as guest" : "Master: not connected, sign-in failed");
        }
    }

    public class MatchmakingBehaviour : SingletonBehaviour<MatchmakingBehaviour>
    {
        public UnityEvent OnRoomStartedEvent = new UnityEvent();
        public UnityEvent OnRoomStartFailedEvent = new UnityEvent();
        public UnityEvent OnAccessDeniedEvent = new UnityEvent();

        /// <summary>Registers a room with these options (one master here, so no region).</summary>
        public void CreateNewRoom(string regionName, MstProperties options, Action failCallback)
        {
            if (!Mst.Connected)
            {
                Debug.LogError("Master: room not created");
                failCallback?.Invoke();
                OnRoomStartFailedEvent.Invoke();
                return;
            }
            // Listed at once here; MST's CreateNewRoom asks a spawner to start a room server
            // first.
            Mst.Register(options);
            OnRoomStartedEvent.Invoke();
        }

        /// <summary>Joins a listed room that has a free place, here: see Mst.Join.</summary>
        public void StartMatch(GameInfoPacket gameInfo)
        {
            var room = Mst.Rooms.Find(r => r.Id == gameInfo.Id);
            if (!Mst.Connected || Mst.Joined != null || room == null || room.OnlinePlayers >= room.MaxPlayers)
            {
                Debug.LogError($"Master: access to room \"{gameInfo.Name}\" denied");
                OnAccessDeniedEvent.Invoke();
                return;
            }
            Mst.Join(room);
        }
    }
}

namespace MasterServerToolkit.Bridges.FishNetworking
{
    public class RoomClient<T> : SingletonBehaviour<T> where T : RoomClient<T>
    {
        /// <summary>Leaves the joined room: see Mst.Leave.</summary>
        public static void Disconnect() => Mst.Leave();
    }

    public class RoomClientManager : RoomClient<RoomClientManager>
    {
    }
}
