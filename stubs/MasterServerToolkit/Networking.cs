// Stand-in for MasterServerToolkit's MstTimer (MasterServerToolkit.Networking), for the game's code only.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MasterServerToolkit.Networking
{
    /// <summary>
    /// Waits on the player loop (Engine.OnTimers: after Invoke, before physics, in the shared context).
    /// A wait is first checked on the frame after the call, never inside it.
    /// </summary>
    public static class MstTimer
    {
        private class Wait { public int Frame; public double Left; public Func<bool> Until; public Action<bool> Done; }

        private static readonly List<Wait> Waits = new List<Wait>();

        static MstTimer()
        {
            Stubs.Engine.OnTimers += Tick;
            Stubs.Engine.OnReset += Waits.Clear;
        }

        public static void WaitForSeconds(float seconds, Action callback) => Add(seconds, null, _ => callback());

        /// <summary>Calls back with true once condition holds, or with false when timeout seconds pass first.</summary>
        public static void WaitUntil(Func<bool> condition, Action<bool> callback, float timeout) => Add(timeout, condition, callback);

        private static void Add(float seconds, Func<bool> until, Action<bool> done) =>
            Waits.Add(new Wait { Frame = Time.frameCount, Left = seconds, Until = until, Done = done });

        private static void Tick()
        {
            foreach (var wait in Waits.ToArray())
            {
                if (wait.Frame == Time.frameCount || !Waits.Contains(wait)) continue;
                wait.Left -= Time.deltaTime;
                try
                {
                    bool met = wait.Until != null && wait.Until();
                    if (!met && wait.Left > 1e-4) continue;
                    Waits.Remove(wait);
                    wait.Done(met || wait.Until == null);
                }
                catch (Exception e)
                {
                    Waits.Remove(wait);
                    Debug.LogException(e);
                }
            }
        }
    }
}
