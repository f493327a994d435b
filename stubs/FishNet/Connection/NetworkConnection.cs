// Stand-in for FishNet's NetworkConnection, for the game's code only.
using FishNet.Object;

namespace FishNet.Connection
{
    /// <summary>A client's connection to the room server (the local player's or a simulated one). Compared by reference.</summary>
    public class NetworkConnection
    {
        public int ClientId { get; internal set; } = -1;

        /// <summary>False until the client joins a room, and again once it leaves.</summary>
        public bool IsValid { get; internal set; }

        public NetworkObject FirstObject { get; private set; }

        public void SetFirstObject(NetworkObject nob) => FirstObject = nob;
    }
}
