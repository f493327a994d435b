// Stand-in for FIMSpace's Ragdoll Animator 2 (FIMSpace.FProceduralAnimation), for the game's code only.
using UnityEngine;

namespace FIMSpace.FProceduralAnimation
{
    public class RagdollAnimator2 : MonoBehaviour
    {
        public RagdollHandler Handler { get; } = new RagdollHandler();
    }

    /// <summary>No bones are simulated: the fall state and impacts are taken and dropped.</summary>
    public class RagdollHandler
    {
        public enum EAnimatingMode { Standing, Falling }

        public void User_SwitchFallState(EAnimatingMode mode) { }
        public void User_AddAllBonesImpact(Vector3 power, float duration) { }
    }
}
