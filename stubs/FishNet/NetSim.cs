// Stand-in support for FishNet: the one process's room server, local client and simulated remote clients.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing.Object;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Transporting;
using UnityEngine;

namespace Stubs
{
    /// <summary>
    /// The room server and the local player's client share this process (a "merged world": one copy of each object serves both). Remote clients
    /// are simulated: ConnectRemoteClient joins one, RunAsClient runs code as it (its ServerRpcs count as sent by it).
    /// </summary>
    public static class NetSim
    {
        /// <summary>The connection of nobody: an unowned object's Owner, the local client's while not in a room.</summary>
        internal static readonly NetworkConnection Empty = new NetworkConnection();

        internal static ServerManager Server;
        internal static ClientManager Client;
        internal static TimeManager Time;
        internal static SceneManager Scenes;
        internal static readonly List<NetworkConnection> Remotes = new List<NetworkConnection>();

        /// <summary>The remote client RunAsClient is running code for, else null (the local client).</summary>
        internal static NetworkConnection Sender;

        private static int _nextClientId;

        static NetSim()
        {
            Reset();
            Engine.OnReset += Reset;
            Engine.OnFrameStart += () => Time.Tick++;
        }

        /// <summary>A new simulated client joins the running room server; null when no server runs.</summary>
        public static NetworkConnection ConnectRemoteClient()
        {
            if (!Server.Started)
            {
                Debug.LogWarning("Remote client could not connect: no room server is running.");
                return null;
            }
            var conn = NewConnection();
            Remotes.Add(conn);
            Server.RaiseRemoteConnectionState(conn, RemoteConnectionState.Started);
            Scenes.RaiseClientLoadedStartScenes(conn, true);
            return conn;
        }

        public static void DisconnectRemoteClient(NetworkConnection conn)
        {
            if (Remotes.Remove(conn))
                Disconnect(conn);
        }

        /// <summary>Runs action as the given client, in the client context.</summary>
        public static void RunAsClient(NetworkConnection conn, Action action)
        {
            var sender = Sender;
            int context = LoopContext.Current;
            Sender = conn;
            LoopContext.Current = 2;
            try
            {
                action();
            }
            finally
            {
                Sender = sender;
                LoopContext.Current = context;
            }
        }

        /// <summary>Runs a callback of the local client: client context, its ServerRpcs sent by the local client.</summary>
        internal static void RunAsLocalClient(Action action)
        {
            var sender = Sender;
            Sender = null;
            Engine.Run(2, action);
            Sender = sender;
        }

        internal static NetworkConnection NewConnection() => new NetworkConnection { ClientId = _nextClientId++, IsValid = true };

        /// <summary>The server despawns the client's objects and raises Stopped; the connection turns invalid.</summary>
        internal static void Disconnect(NetworkConnection conn)
        {
            foreach (var nob in ManagedObjects.Spawned.Where(n => n != null && n.Owner == conn).ToList())
                if (nob.IsSpawned)
                    ManagedObjects.Despawn(nob.gameObject);
            Server.RaiseRemoteConnectionState(conn, RemoteConnectionState.Stopped);
            conn.IsValid = false;
            conn.SetFirstObject(null);
        }

        private static void Reset()
        {
            Server = new ServerManager();
            Client = new ClientManager();
            Time = new TimeManager();
            Scenes = new SceneManager();
            Remotes.Clear();
            Sender = null;
            _nextClientId = 0;
            ManagedObjects.Spawned.Clear();
        }
    }
}
