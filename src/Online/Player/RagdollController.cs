/*
 * Switches a procedural ragdoll between falling and standing. Awake finds the animator on this
 * object if none is assigned, and both public calls do nothing when no animator is found.
 */
using FIMSpace.FProceduralAnimation;
using Game.Enemy.Effects;
using General.Items;
using UnityEngine;

namespace Online.Player
{
    public class RagdollController : MonoBehaviour
    {
        [SerializeField] private RagdollAnimator2 _ragdollAnimator;
        /// <summary>
        /// Multiplies the impact direction, so a unit direction gets this push strength.
        /// </summary>
        [SerializeField] private float _fallImpactPower = 10f;
        [SerializeField] private float _fallImpactDuration = 0.5f;

        private void Awake()
        {
            if (_ragdollAnimator == null)
            {
                _ragdollAnimator = GetComponent<RagdollAnimator2>();
            }
        }

        public void EnableRagdoll(Vector3 impactDirection)
        {
            if (_ragdollAnimator == null) return;

            var handler = _ragdollAnimator.Handler;
            // Falling mode is entered before the push so the impact acts on loose bones.
            handler.User_SwitchFallState(RagdollHandler.EAnimatingMode.Falling);

            // With the defaults, a direction of (0, 0, 1) pushes every bone by (0, 0, 10) for 0.5
            // seconds.
            handler.User_AddAllBonesImpact(impactDirection * _fallImpactPower, duration: _fallImpactDuration);
        }

        public void DisableRagdoll()
        {
            if (_ragdollAnimator == null) return;

            var handler = _ragdollAnimator.Handler;
            // Returns the ragdoll to standing mode; no impact is applied.
            handler.User_SwitchFallState(RagdollHandler.EAnimatingMode.Standing);
        }
    }
}
