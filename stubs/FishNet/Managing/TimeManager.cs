// Stand-in for FishNet's TimeManager and PreciseTick (FishNet.Managing.Timing), for the game's code only.
using System;

namespace FishNet.Managing.Timing
{
    /// <summary>One tick per frame of the player loop.</summary>
    public class TimeManager
    {
        public uint Tick { get; internal set; }

        /// <summary>Seconds since the given tick, not below zero.</summary>
        public double TimePassed(uint previousTick) => Math.Max(0d, ((long)Tick - previousTick) * (double)UnityEngine.Time.deltaTime);
    }

    public struct PreciseTick
    {
        public uint Tick;
    }
}
