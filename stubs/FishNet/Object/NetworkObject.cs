// Stand-in for FishNet's NetworkObject, for the game's code only.
using System;
using FishNet.Connection;
using UnityEngine;

namespace FishNet.Object
{
    /// <summary>Marks a networked hierarchy; spawning gives it an owner (see FishNet.Managing.Object.ManagedObjects).</summary>
    public class NetworkObject : MonoBehaviour
    {
        /// <summary>The owning client, or an invalid connection when nobody owns it.</summary>
        public NetworkConnection Owner { get; internal set; } = Stubs.NetSim.Empty;

        [field: NonSerialized]
        public bool IsSpawned { get; internal set; }

        [NonSerialized]
        internal bool IsSceneObject;
    }
}
