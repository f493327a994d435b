// Stand-in for FishNet namespaces the game imports without using their members (one real FishNet type each, empty).
namespace FishNet.Managing.Logging
{
    public enum LoggingType
    {
        Off,
        Error,
        Warning,
        Common,
    }
}

namespace FishNet.Component.Spawning
{
    public class PlayerSpawner : UnityEngine.MonoBehaviour
    {
    }
}

namespace FishNet.Serializing
{
    public class Writer
    {
    }
}
