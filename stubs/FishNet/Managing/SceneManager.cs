// Stand-in for FishNet's SceneManager (FishNet.Managing.Scened), for the game's code only.
using System;
using FishNet.Connection;
using FishNet.Object;
using Stubs;

namespace FishNet.Managing.Scened
{
    /// <summary>The room has one scene, already loaded when a client joins.</summary>
    public class SceneManager
    {
        /// <summary>Raised when a client has joined the room's scene: for the server (server context), then for the local client (client context).</summary>
        public event Action<NetworkConnection, bool> OnClientLoadedStartScenes;

        public void AddOwnerToDefaultScene(NetworkObject nob)
        {
        }

        internal void RaiseClientLoadedStartScenes(NetworkConnection conn, bool asServer)
        {
            Action raise = () => OnClientLoadedStartScenes?.Invoke(conn, asServer);
            if (asServer)
                Engine.Run(1, raise);
            else
                NetSim.RunAsLocalClient(raise);
        }
    }
}
