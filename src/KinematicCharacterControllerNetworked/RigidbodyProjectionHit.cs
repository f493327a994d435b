/*
 * Plain data record of a Rigidbody contact: point, effective normal, velocity and stability flag.
 */
using UnityEngine;

namespace KinematicCharacterControllerNetworked
{
    public struct RigidbodyProjectionHit
    {
        public Rigidbody Rigidbody;
        public Vector3 HitPoint;
        public Vector3 EffectiveHitNormal;
        public Vector3 HitVelocity;
        public bool StableOnHit;
    }
}
