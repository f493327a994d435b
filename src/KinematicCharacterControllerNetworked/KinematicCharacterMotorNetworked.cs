using UnityEngine;

namespace KinematicCharacterControllerNetworked
{
    /// <summary>
    /// Moves the character's transform as its capsule: stops at non-trigger colliders and slides along them,
    /// and keeps the capsule's bottom on the ground found by a ray down.
    /// </summary>
    public class KinematicCharacterMotorNetworked : MonoBehaviour
    {
        private const float SKIN_WIDTH = 0.02f;
        private const float GROUND_SNAP_DISTANCE = 0.3f;

        [SerializeField] private CapsuleCollider _capsule;

        private RaycastHit[] _hits = new RaycastHit[16];

        public bool IsGrounded { get; private set; }

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            _capsule.radius = radius;
            _capsule.height = Mathf.Max(height, radius * 2f);
            _capsule.center = new Vector3(0f, yOffset, 0f);
        }

        /// <summary>
        /// Moves by the velocity over deltaTime; returns the velocity left after the hits.
        /// </summary>
        public Vector3 Move(Vector3 velocity, float deltaTime)
        {
            Vector3 moved = MovePlanar(new Vector3(velocity.x, 0f, velocity.z) * deltaTime);
            velocity.x = moved.x / deltaTime;
            velocity.z = moved.z / deltaTime;

            float halfHeight = _capsule.height * 0.5f;
            Vector3 center = GetCenter();
            float fall = Mathf.Max(0f, -velocity.y * deltaTime);
            float snap = IsGrounded ? GROUND_SNAP_DISTANCE : 0f;

            if (velocity.y <= 0f && Cast(center, Vector3.down, halfHeight + fall + snap, out RaycastHit ground))
            {
                transform.position += Vector3.up * (halfHeight - ground.distance);
                velocity.y = 0f;
                IsGrounded = true;
                return velocity;
            }

            IsGrounded = false;
            float rise = velocity.y * deltaTime;
            if (rise > 0f && Cast(center, Vector3.up, halfHeight + rise, out RaycastHit ceiling))
            {
                rise = Mathf.Max(0f, ceiling.distance - halfHeight - SKIN_WIDTH);
                velocity.y = 0f;
            }

            transform.position += Vector3.up * rise;
            return velocity;
        }

        private Vector3 MovePlanar(Vector3 delta)
        {
            Vector3 start = transform.position;

            // One slide along the first wall hit, then stop at the next.
            for (int i = 0; i < 2 && delta.sqrMagnitude > 0f; i++)
            {
                float distance = delta.magnitude;
                Vector3 direction = delta / distance;

                if (!CastBody(direction, distance + _capsule.radius + SKIN_WIDTH, out RaycastHit hit))
                {
                    transform.position += delta;
                    break;
                }

                float free = Mathf.Clamp(hit.distance - _capsule.radius - SKIN_WIDTH, 0f, distance);
                transform.position += direction * free;
                delta -= direction * free;
                delta -= hit.normal * Vector3.Dot(delta, hit.normal);
                delta.y = 0f;
            }

            return transform.position - start;
        }

        /// <summary>
        /// Casts from the centres of the capsule's lower and upper spheres; returns the nearer hit.
        /// </summary>
        private bool CastBody(Vector3 direction, float distance, out RaycastHit hit)
        {
            Vector3 offset = Vector3.up * (_capsule.height * 0.5f - _capsule.radius);
            Vector3 center = GetCenter();
            bool low = Cast(center - offset, direction, distance, out RaycastHit lowHit);
            bool high = Cast(center + offset, direction, distance, out hit);

            if (low && (!high || lowHit.distance < hit.distance))
                hit = lowHit;

            return low || high;
        }

        /// <summary>
        /// The nearest hit of a non-trigger collider that is not part of this character.
        /// </summary>
        private bool Cast(Vector3 origin, Vector3 direction, float distance, out RaycastHit nearest)
        {
            nearest = new RaycastHit();
            bool found = false;
            int count = Physics.RaycastNonAlloc(new Ray(origin, direction), _hits, distance, -1, QueryTriggerInteraction.Ignore);

            for (int i = 0; i < count; i++)
            {
                Collider other = _hits[i].collider;
                if (other.transform.root == transform.root)
                    continue;

                if (!found || _hits[i].distance < nearest.distance)
                {
                    nearest = _hits[i];
                    found = true;
                }
            }

            return found;
        }

        private Vector3 GetCenter()
        {
            return transform.position + Vector3.up * _capsule.center.y;
        }
    }
}
