// Stand-in for FishNet's TimeManager and PreciseTick (FishNet.Managing.Timing), for the game's code only.
using System;

namespace FishNet.Managing.Timing
{
    /// <summary>One tick per frame of the player loop.</summary>
    public class TimeManager
    {
        public uint Tick { get; internal set; }

        public double TickDelta => UnityEngine.Time.deltaTime;

        /// <summary>Seconds since the given tick.</summary>
        public double TimePassed(uint previousTick, bool allowNegative = false)
        {
            double passed = ((long)Tick - previousTick) * TickDelta;
            return allowNegative ? passed : Math.Max(0d, passed);
        }
    }

    public struct PreciseTick
    {
        public uint Tick;
    }
}
