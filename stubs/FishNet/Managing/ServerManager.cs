// Stand-in for FishNet's ServerManager (FishNet.Managing.Server), for the game's code only.
using System;
using System.Linq;
using FishNet.Connection;
using FishNet.Managing.Object;
using FishNet.Object;
using FishNet.Transporting;
using Stubs;
using UnityEngine;

namespace FishNet.Managing.Server
{
    /// <summary>The room server: starting it spawns the scene's network objects; Spawn/Despawn are refused in the client context.</summary>
    public class ServerManager
    {
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        public bool Started { get; private set; }

        public bool StartConnection()
        {
            if (Started)
                return false;
            Started = true;
            ManagedObjects.SpawnSceneObjects();
            return true;
        }

        /// <summary>Disconnects every client (the local one too), despawns every object and stops.</summary>
        public bool StopConnection(bool sendDisconnectMessage)
        {
            if (!Started)
                return false;
            // sendDisconnectMessage is ignored in this stub, unlike FishNet, where it decides
            // whether clients are told.
            NetSim.Client.StopConnection();
            foreach (var conn in NetSim.Remotes.ToList())
                NetSim.DisconnectRemoteClient(conn);
            ManagedObjects.DespawnAll();
            Started = false;
            return true;
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            if (CanChangeObjects("Spawn", go))
                ManagedObjects.Spawn(go, ownerConnection);
        }

        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null) => Spawn(nob.gameObject, ownerConnection);

        public void Despawn(GameObject go, DespawnType? despawnType = null)
        {
            // despawnType is ignored in this stub: the object is always destroyed, unlike FishNet,
            // which can pool it.
            if (CanChangeObjects("Despawn", go))
                ManagedObjects.Despawn(go);
        }

        public void Despawn(NetworkObject nob, DespawnType? despawnType = null) => Despawn(nob.gameObject, despawnType);

        internal void RaiseRemoteConnectionState(NetworkConnection conn, RemoteConnectionState state) =>
            Engine.Run(1, () => OnRemoteConnectionState?.Invoke(conn, new RemoteConnectionStateArgs(state)));

        private bool CanChangeObjects(string action, GameObject go)
        {
            if (Started && LoopContext.Current != 2)
                return true;
            Debug.LogWarning($"{action} of {go.name} refused: only an active server can spawn or despawn objects.");
            return false;
        }
    }
}
