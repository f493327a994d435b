// Stand-in for FishNet's ClientManager (FishNet.Managing.Client), for the game's code only.
using FishNet.Connection;
using FishNet.Transporting;
using Stubs;
using UnityEngine;

namespace FishNet.Managing.Client
{
    /// <summary>The local player's client: joining makes Connection valid and raises the server's and the client's join events.</summary>
    public class ClientManager
    {
        /// <summary>The local client's connection; an invalid one while not in a room.</summary>
        public NetworkConnection Connection { get; private set; } = NetSim.Empty;

        public bool Started { get; private set; }

        public bool StartConnection()
        {
            if (Started)
                return false;
            if (!NetSim.Server.Started)
            {
                Debug.LogWarning("Client could not connect: no room server is running.");
                return false;
            }
            Started = true;
            Connection = NetSim.NewConnection();
            NetSim.Server.RaiseRemoteConnectionState(Connection, RemoteConnectionState.Started);
            NetSim.Scenes.RaiseClientLoadedStartScenes(Connection, true);
            NetSim.Scenes.RaiseClientLoadedStartScenes(Connection, false);
            return true;
        }

        public bool StopConnection()
        {
            if (!Started)
                return false;
            Started = false;
            NetSim.Disconnect(Connection);
            Connection = NetSim.Empty;
            return true;
        }
    }
}
