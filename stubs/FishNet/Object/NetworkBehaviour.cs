// Stand-in for FishNet's NetworkBehaviour, for the game's code only.
using System;
using FishNet.Connection;
using FishNet.Managing.Timing;
using Stubs;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>A component of a NetworkObject's hierarchy. A spawned object lives on both sides, so the
    /// Is*Initialized/Is*Started flags are all true once it is spawned; IsOwner means owned by the local client, or in the client context by the
    /// simulated client NetSim.RunAsClient runs the code as.</summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized]
        private NetworkObject _networkObject;

        /// <summary>The nearest NetworkObject on this object or above it.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                for (var t = transform; _networkObject == null && t != null; t = t.parent)
                    _networkObject = t.GetComponent<NetworkObject>();
                return _networkObject;
            }
        }

        public TimeManager TimeManager => NetSim.Time;

        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsServerInitialized => IsSpawned;
        public bool IsClientInitialized => IsSpawned;
        public bool IsServerStarted => IsSpawned;
        public bool IsClientStarted => IsSpawned;
        public bool IsOwner => LoopContext.Current == 2 && NetSim.Sender != null
            ? Owner == NetSim.Sender
            : NetSim.Client.Connection.IsValid && Owner == NetSim.Client.Connection;
        public NetworkConnection Owner => NetworkObject != null ? NetworkObject.Owner : NetSim.Empty;

        public virtual void Awake()
        {
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null) => NetSim.Server.Spawn(go, ownerConnection);
        public void Spawn(NetworkObject nob, NetworkConnection ownerConnection = null) => NetSim.Server.Spawn(nob, ownerConnection);
        public void Despawn(GameObject go, DespawnType? despawnType = null) => NetSim.Server.Despawn(go, despawnType);
        public void Despawn(NetworkObject nob, DespawnType? despawnType = null) => NetSim.Server.Despawn(nob, despawnType);
    }
}
