// Stand-in for FishNet's RPC and method attributes (FishNet.Object); stubs/Weaver acts on them, see RpcRuntime.
using System;

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute
    {
        public bool ExcludeOwner;
        public bool ExcludeServer;
        public bool BufferLast;
        public bool RunLocally;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class TargetRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute
    {
    }

    /// <summary>
    /// Only Destroy here; FishNet's DespawnType also has Pool.
    /// </summary>
    public enum DespawnType
    {
        Destroy,
    }
}
