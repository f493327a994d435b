// Stand-in for FIMSpace's Ragdoll Animator 2 (FIMSpace.FProceduralAnimation), for the game's code only.
using System.Collections.Generic;
using UnityEngine;

namespace FIMSpace.FProceduralAnimation
{
    public class RagdollAnimator2 : MonoBehaviour
    {
        public RagdollHandler Handler { get; } = new RagdollHandler();
    }

    /// <summary>Keeps the fall state and the impacts it is given; no bones are simulated.</summary>
    public class RagdollHandler
    {
        public enum EAnimatingMode { Standing, Falling }

        public EAnimatingMode AnimatingMode { get; private set; } = EAnimatingMode.Standing;
        public List<(Vector3 Power, float Duration)> Impacts { get; } = new List<(Vector3, float)>();

        public void User_SwitchFallState(EAnimatingMode mode) => AnimatingMode = mode;
        public void User_AddAllBonesImpact(Vector3 power, float duration) => Impacts.Add((power, duration));
    }
}
