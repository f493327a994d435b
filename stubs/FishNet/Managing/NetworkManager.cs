// Stand-in for FishNet's NetworkManager (FishNet.Managing), for the game's code only.
using FishNet.Managing.Client;
using FishNet.Managing.Scened;
using FishNet.Managing.Server;
using Stubs;
using UnityEngine;

namespace FishNet.Managing
{
    /// <summary>The room scene's network component; the managers it hands out are the process-wide ones of NetSim.</summary>
    public class NetworkManager : MonoBehaviour
    {
        public ServerManager ServerManager => NetSim.Server;
        public ClientManager ClientManager => NetSim.Client;
        public SceneManager SceneManager => NetSim.Scenes;
    }

    public static class NetworkManagerExtensions
    {
        public static void LogWarning(string value) => Debug.LogWarning(value);
    }
}
