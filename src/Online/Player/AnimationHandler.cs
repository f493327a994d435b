/*
 * Drives movement animation from input: Init stores the input handler and subscribes to its move
 * event, and OnDisable unsubscribes.
 */
using FishNet.Component.Animating;
using FishNet.Object;
using UnityEngine;

namespace Online.Player
{
    public class AnimationHandler : NetworkBehaviour
    {
        [SerializeField] private NetworkAnimator _animator;

        private IInputHandler _inputHandler;

        private void OnDisable()
        {
            Unsubscribe();
        }

        public void Init(IInputHandler input)
        {
            _inputHandler = input;
            Subscribe();
        }

        private void Subscribe()
        {
            _inputHandler.OnMoveEvent += HandleMovement;
        }
        private void Unsubscribe()
        {
            // The null check covers a disable before Init has run.
            if (_inputHandler != null)
            {
                _inputHandler.OnMoveEvent -= HandleMovement;
            }
        }

        void HandleMovement(Vector2 moveInput)
        {
            // The move vector's x goes to VelocityX and its y to VelocityZ, since y is forward
            // input.
            _animator.Animator.SetFloat("VelocityX", moveInput.x);
            _animator.Animator.SetFloat("VelocityZ", moveInput.y);
        }
    }
}
