// Stand-in for FishNet's sync type settings, attributes and operations (FishNet.Object.Synchronizing).
using System;
using UnityEngine;

namespace FishNet.Object.Synchronizing
{
    public struct SyncTypeSettings
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AllowMutableSyncTypeAttribute : Attribute
    {
    }

    public enum SyncDictionaryOperation
    {
        Add,
        Clear,
        Remove,
        Set,
    }

    public enum SyncTimerOperation
    {
        Start,
        Stop,
        Finished,
        End,
    }

    internal static class SyncTypes
    {
        /// <summary>One shared value: the client context may not write it (as in FishNet, where only the server does).</summary>
        internal static bool CanWrite(string type)
        {
            if (Stubs.LoopContext.Current != 2)
                return true;
            Debug.LogWarning($"{type} not changed: only the server may change a synchronized value, and this code runs as a client.");
            return false;
        }
    }
}
