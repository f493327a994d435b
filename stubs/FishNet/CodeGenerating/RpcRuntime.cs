// Stand-in for FishNet's generated RPC code: the calls stubs/Weaver inserts into marked methods of Game.dll.
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using Stubs;
using UnityEngine;

namespace FishNet.CodeGenerating
{
    /// <summary>
    /// Each method marked [ServerRpc], [ObserversRpc], [TargetRpc], [Server] or [Client] starts with
    /// <c>prev = Enter(this, "Type.Method", kind, flags, ref conn)</c>: below 0 the body is skipped (default
    /// result), else it runs in the context Enter set and <c>Exit(prev)</c> restores the caller's context.
    /// kind: 1 ServerRpc, 2 ObserversRpc, 3 TargetRpc, 4 Server, 5 Client. flags: 1 RequireOwnership, 2 ExcludeOwner.
    /// A ServerRpc or [Client] method called in the server's context is dropped: the room is a dedicated server.
    /// conn: a ServerRpc's trailing NetworkConnection (filled with the caller when null), a TargetRpc's target.
    /// Observers/Target RPC bodies run as the local client even inside NetSim.RunAsClient (prev then has bit 4 set).
    /// </summary>
    public static class RpcRuntime
    {
        private static readonly Stack<NetworkConnection> _senders = new Stack<NetworkConnection>();

        public static int Enter(object self, string name, int kind, int flags, ref NetworkConnection conn)
        {
            int prev = LoopContext.Current;
            var behaviour = self as NetworkBehaviour;
            switch (kind)
            {
                case 1:
                    var sender = NetSim.Sender ?? NetSim.Client.Connection;
                    if (prev == 1 || !sender.IsValid)
                        return Drop($"ServerRpc {name} not sent: no client is active on this side to send it.");
                    if (behaviour == null || !behaviour.IsSpawned)
                        return Drop($"ServerRpc {name} not sent: the object is not spawned.");
                    if ((flags & 1) != 0 && behaviour.Owner != sender)
                        return Drop($"ServerRpc {name} ignored: connection {sender.ClientId} does not own {behaviour.gameObject.name}.");
                    conn ??= sender;
                    LoopContext.Current = 1;
                    return prev;
                case 2:
                    if ((flags & 2) != 0 && behaviour != null && behaviour.IsOwner)
                        return -1;
                    return AsLocalClient(prev);
                case 3:
                    if (conn == null || !conn.IsValid || conn != NetSim.Client.Connection)
                        return -1;
                    return AsLocalClient(prev);
                case 4:
                    if (!NetSim.Server.Started)
                        return Drop($"{name} not run: the server is not active.");
                    LoopContext.Current = 1;
                    return prev;
                default:
                    if (prev == 1)
                        return Drop($"{name} not run: the client is not active on this side.");
                    LoopContext.Current = 2;
                    return prev;
            }
        }

        public static void Exit(int prev)
        {
            if ((prev & 4) != 0)
                NetSim.Sender = _senders.Pop();
            LoopContext.Current = prev & 3;
        }

        private static int AsLocalClient(int prev)
        {
            _senders.Push(NetSim.Sender);
            NetSim.Sender = null;
            LoopContext.Current = 2;
            return prev | 4;
        }

        private static int Drop(string warning)
        {
            Debug.LogWarning(warning);
            return -1;
        }
    }
}
