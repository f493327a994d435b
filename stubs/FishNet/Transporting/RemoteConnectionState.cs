// Stand-in for FishNet's remote connection state (FishNet.Transporting), for the game's code only.
namespace FishNet.Transporting
{
    public enum RemoteConnectionState
    {
        Stopped,
        Started,
    }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;

        public RemoteConnectionStateArgs(RemoteConnectionState connectionState) => ConnectionState = connectionState;
    }
}
