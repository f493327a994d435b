// Stand-in for FishNet's InstanceFinder, for the game's code only.
using FishNet.Managing;
using FishNet.Managing.Client;
using Stubs;

namespace FishNet
{
    /// <summary>The managers of the one simulated room; Is*Started answer for the running context
    /// (LoopContext: 0 shared, 1 server, 2 client).</summary>
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => UnityEngine.Object.FindObjectOfType<NetworkManager>();
        public static ClientManager ClientManager => NetSim.Client;

        /// <summary>True only in the server context while the room server runs.</summary>
        public static bool IsServerStarted => NetSim.Server.Started && LoopContext.Current == 1;

        /// <summary>True in the client and shared contexts while the local client is connected.</summary>
        public static bool IsClientStarted => NetSim.Client.Started && LoopContext.Current != 1;
    }
}
