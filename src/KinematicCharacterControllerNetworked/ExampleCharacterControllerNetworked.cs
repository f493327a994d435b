/*
 * Turns the player's inputs into a velocity each frame on the owner's copy and hands it to the
 * motor, which moves the transform and returns what is left after hits. On the ground the velocity
 * is simply the input times the walk speed. In the air it builds on the last frame's velocity with
 * capped acceleration, gravity and drag.
 */
using FishNet.Object;
using UnityEngine;

namespace KinematicCharacterControllerNetworked
{
    /// <summary>
    /// The character's movement: walking on the ground, air control with drag, gravity, jump and double jump.
    /// Only the owner's copy moves the shared transform.
    /// </summary>
    public class ExampleCharacterControllerNetworked : NetworkBehaviour
    {
        public struct PlayerCharacterInputs
        {
            public float MoveAxisForward;
            public float MoveAxisRight;
            public float LookYaw;
            public bool JumpDown;
        }

        [SerializeField] private KinematicCharacterMotorNetworked _motor;

        [Header("Stable Movement")]
        public float MaxStableMoveSpeed = 10f;

        [Header("Air Movement")]
        public float MaxAirMoveSpeed = 15f;
        public float AirAccelerationSpeed = 15f;
        public float Drag = 0.1f;

        [Header("Jumping")]
        public bool AllowDoubleJump = false;
        public float JumpUpSpeed = 10f;

        [Header("Misc")]
        public Vector3 Gravity = new Vector3(0f, -30f, 0f);

        private Vector3 _moveInput;
        private Vector3 _velocity;
        private Vector3 _addedVelocity;
        private bool _jumpRequested;
        private bool _doubleJumpConsumed;

        public void SetInputs(ref PlayerCharacterInputs inputs)
        {
            // Clamping keeps diagonals from being faster: input (1, 1) has length 1.41 and is cut
            // to 1.
            _moveInput = Vector3.ClampMagnitude(new Vector3(inputs.MoveAxisRight, 0f, inputs.MoveAxisForward), 1f);
            // The yaw is applied at once and adds up, so LookYaw is a turn in degrees for this
            // frame, not a heading.
            _motor.transform.rotation *= Quaternion.Euler(0f, inputs.LookYaw, 0f);

            if (inputs.JumpDown)
                _jumpRequested = true;
        }

        /// <summary>
        /// Pushes the character away from the point, on top of its own movement.
        /// </summary>
        public void PushFromPoint(Vector3 point, float force)
        {
            // On the ground a push lasts only the frame it is added in; in the air it stays in the
            // velocity the motor returns.
            _addedVelocity += (_motor.transform.position - point).normalized * force;
        }

        private void Update()
        {
            if (!IsOwner)
                return;

            float deltaTime = Time.deltaTime;
            Vector3 move = _motor.transform.rotation * _moveInput;

            if (_motor.IsGrounded)
            {
                _doubleJumpConsumed = false;
                _velocity = move * MaxStableMoveSpeed;

                if (_jumpRequested)
                    _velocity.y = JumpUpSpeed;
            }
            else
            {
                // Input adds speed up to MaxAirMoveSpeed; faster motion (a push) is kept but not increased.
                Vector3 planar = new Vector3(_velocity.x, 0f, _velocity.z);
                Vector3 accelerated = planar + move * (AirAccelerationSpeed * deltaTime);
                // For example, after a push to a planar speed of 20 with a cap of 15, input that
                // raises it to 20.2 is scaled back to 20.
                if (accelerated.magnitude > MaxAirMoveSpeed && accelerated.magnitude > planar.magnitude)
                    accelerated = accelerated.normalized * Mathf.Max(MaxAirMoveSpeed, planar.magnitude);

                _velocity = new Vector3(accelerated.x, _velocity.y, accelerated.z);

                if (_jumpRequested && AllowDoubleJump && !_doubleJumpConsumed)
                {
                    _velocity.y = JumpUpSpeed;
                    _doubleJumpConsumed = true;
                }

                _velocity += Gravity * deltaTime;
                // Drag 0.1 over a 0.02 s frame scales the velocity by about 0.998.
                _velocity *= 1f / (1f + Drag * deltaTime);
            }

            // A request not used this frame is dropped, so a jump pressed in the air without a
            // double jump is not kept for landing.
            _jumpRequested = false;
            _velocity = _motor.Move(_velocity + _addedVelocity, deltaTime);
            _addedVelocity = Vector3.zero;
        }
    }
}
