/*
 * Each frame on the owner, collects move and jump from the input handler's events and turns mouse
 * motion into a yaw for the character and a clamped pitch on the camera's parent, then passes the
 * inputs to the character controller. Init must run first: until it finds the input handler,
 * Update does nothing.
 */
using FishNet.Object;
using Game.Enemy;
using General.Interface;
using Online.Player;
using UnityEngine;

namespace KinematicCharacterControllerNetworked.Examples
{
    /// <summary>
    /// The owner's controls: moving and jumping from the player's input handler, looking with the mouse scaled
    /// by the Settings' sensitivity (slower while scoped); the state handler can forbid moving or turning.
    /// Turning reads the current yaw and pitch back from the transforms each frame.
    /// </summary>
    public class ExamplePlayerNetworked : NetworkBehaviour
    {
        [SerializeField] private ExampleCharacterControllerNetworked _character;
        [SerializeField] private float _scopeRotationMultiplier = 0.3f;
        [SerializeField] private float _maxPitch = 85f;

        private Transform _cameraParent;
        private StateHandler _stateHandler;
        private IInputHandler _inputHandler;
        private Vector2 _moveInput;
        private bool _jumpDown;
        private bool _inScope;

        public void Init(Camera camera, Transform parent, StateHandler stateHandler)
        {
            // With zero local position and rotation, the camera follows its parent's pitch
            // exactly.
            camera.transform.SetParent(parent, false);
            camera.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            _cameraParent = parent;
            _stateHandler = stateHandler;
            _inputHandler = transform.root.GetComponentInChildren<IInputHandler>();
            _inputHandler.OnMoveEvent += OnMove;
            _inputHandler.OnJumpEvent += OnJump;
        }

        public void SetInScope(bool value)
        {
            _inScope = value;
        }

        private void OnDestroy()
        {
            if (_inputHandler != null)
            {
                _inputHandler.OnMoveEvent -= OnMove;
                _inputHandler.OnJumpEvent -= OnJump;
            }
        }

        private void OnMove(Vector2 moveInput)
        {
            _moveInput = moveInput;
        }

        private void OnJump()
        {
            _jumpDown = true;
        }

        private void Update()
        {
            if (!IsOwner || _inputHandler == null)
                return;

            var inputs = new ExampleCharacterControllerNetworked.PlayerCharacterInputs();

            // A blocked state sends zero movement and no jump; a jump pressed in the meantime is
            // lost when the flag is cleared below.
            if (_stateHandler.CanMove)
            {
                inputs.MoveAxisForward = _moveInput.y;
                inputs.MoveAxisRight = _moveInput.x;
                inputs.JumpDown = _jumpDown;
            }

            if (_stateHandler.CanRotate)
            {
                float speed = InterfaceManager.Instance.Setting.MouseSensitivity;
                if (_inScope)
                    speed *= _scopeRotationMultiplier;

                inputs.LookYaw = Input.GetAxis("Mouse X") * speed;

                float pitch = _cameraParent.localEulerAngles.x;
                // Euler x comes back between 0 and 360, so 350 becomes -10; without this step it
                // would be clamped to 85.
                if (pitch > 180f)
                    pitch -= 360f;
                // Moving the mouse up lowers the angle, and the clamp keeps it within plus or
                // minus _maxPitch.
                pitch = Mathf.Clamp(pitch - Input.GetAxis("Mouse Y") * speed, -_maxPitch, _maxPitch);
                _cameraParent.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            }

            // The flag is cleared each frame, so one press gives one jump request.
            _jumpDown = false;
            _character.SetInputs(ref inputs);
        }
    }
}
