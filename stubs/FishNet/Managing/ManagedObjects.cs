// Stand-in for FishNet's object spawning (FishNet.Managing.Object), used by ServerManager and NetSim.
using System.Collections.Generic;
using System.Linq;
using FishNet.Connection;
using FishNet.Object;
using Stubs;
using UnityEngine;

namespace FishNet.Managing.Object
{
    /// <summary>
    /// Spawning instantiates nothing: it gives the NetworkObjects of a hierarchy (nested ones too) an owner,
    /// pins the hierarchy to the shared context, then calls OnStartServer (server context) and OnStartClient
    /// (client context) on their NetworkBehaviours. Despawning calls OnStopClient/OnStopServer, then destroys.
    /// </summary>
    public static class ManagedObjects
    {
        internal static readonly List<NetworkObject> Spawned = new List<NetworkObject>();

        internal static void Spawn(GameObject go, NetworkConnection owner)
        {
            var nobs = go.GetComponentsInChildren<NetworkObject>(true).Where(n => !n.IsSpawned).ToList();
            foreach (var nob in nobs)
                Register(nob, owner ?? NetSim.Empty, false);
            Start(nobs);
        }

        /// <summary>The room scene's NetworkObjects (inactive ones too) spawn, unowned, when the server starts.</summary>
        internal static void SpawnSceneObjects()
        {
            var nobs = UnityEngine.Object.FindObjectsOfType<NetworkObject>(true).Where(n => !n.IsSpawned).ToList();
            foreach (var nob in nobs)
                Register(nob, NetSim.Empty, true);
            Start(nobs);
        }

        internal static void Despawn(GameObject go)
        {
            var nobs = go.GetComponentsInChildren<NetworkObject>(true).Where(n => n.IsSpawned).ToList();
            Stop(nobs);
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
                t.gameObject.contextPinned = false;
            UnityEngine.Object.Destroy(go);
        }

        /// <summary>Server stop: every live spawned object despawns; all but the scene's are destroyed.</summary>
        internal static void DespawnAll()
        {
            var nobs = Spawned.Where(n => n != null).ToList();
            Stop(nobs);
            foreach (var nob in nobs.Where(n => !n.IsSceneObject))
                UnityEngine.Object.Destroy(nob.gameObject);
            Spawned.Clear();
        }

        private static void Register(NetworkObject nob, NetworkConnection owner, bool sceneObject)
        {
            nob.IsSceneObject = sceneObject;
            nob.Owner = owner;
            nob.IsSpawned = true;
            Spawned.Add(nob);
            foreach (var t in nob.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.loopContext = 0;
                t.gameObject.contextPinned = true;
            }
        }

        private static void Start(List<NetworkObject> nobs)
        {
            var behaviours = nobs.SelectMany(Behaviours).ToList();
            foreach (var b in behaviours)
                Engine.Run(1, b.OnStartServer);
            foreach (var b in behaviours)
                NetSim.RunAsLocalClient(b.OnStartClient);
        }

        private static void Stop(List<NetworkObject> nobs)
        {
            var behaviours = nobs.SelectMany(Behaviours).ToList();
            foreach (var b in behaviours)
                NetSim.RunAsLocalClient(b.OnStopClient);
            foreach (var b in behaviours)
                Engine.Run(1, b.OnStopServer);
            foreach (var nob in nobs)
            {
                nob.IsSpawned = false;
                Spawned.Remove(nob);
                if (nob.Owner.FirstObject == nob)
                    nob.Owner.SetFirstObject(null);
            }
        }

        private static IEnumerable<NetworkBehaviour> Behaviours(NetworkObject nob) =>
            nob.GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == nob);
    }
}
