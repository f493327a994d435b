// Stand-in for FishNet namespaces the game imports without using their members (one real FishNet type each, empty).
namespace FishNet.Managing.Logging
{
    public enum LoggingType
    {
    }
}

namespace FishNet.Component.Spawning
{
    public class PlayerSpawner
    {
    }
}

namespace FishNet.Serializing
{
    public class Writer
    {
    }
}
