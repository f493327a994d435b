/*
 * Reads keyboard, mouse and touch input each frame and turns it into events for player systems,
 * also opening interface panels directly. Update polls on clients only and calls the checks in a
 * fixed order. Most checks look at InterfaceManager's mobile flag to pick SimpleInput touch
 * controls or Unity's Input, and some desktop-only keys are skipped on mobile. _isMoveOrShoot is
 * set to true by moving or shooting and is handed to OnChangeCharacterFunc to decide whether a
 * character change is allowed.
 */
using System;
using UnityEngine;
using SimpleInputNamespace;
using General;
using General.Interface;
using FishNet;
using FishNet.Object;

namespace Online.Player
{
    public class InputHandler : MonoBehaviour, IInputHandler
    {
        public event Action OnJumpEvent;
        public event Action OnPressShootEvent;
        public event Action OnUnPressShootEvent;
        public event Action<InputData> OnSwitchNumberKeyEvent;
        public event Action OnSwitchNumberNextKeyEvent;
        public event Action OnSwitchNumberPreviousKeyEvent;
        public event Action OnReloadEvent;
        public event Action<Vector2> OnMoveEvent;
        public event Action OnRightMouseDownEvent;
        public event Action OnRightMouseUpEvent;
        public event Action OnChangeTeamEvent;
        /// <summary>
        /// Asked by CanChange with _isMoveOrShoot; if several handlers are attached, only the last
        /// one's result counts.
        /// </summary>
        public event Func<bool, bool> OnChangeCharacterFunc;
        public event Action<bool> OnChangeCharacterEvent;
        public event Action OnCursorEnableEvent;
        public event Action OnCursorDisableEvent;

        /// <summary>
        /// Set to true on the first move or shot; nothing in this class sets it back to false.
        /// </summary>
        private bool _isMoveOrShoot = false;

        private void Update()
        {
            // A running server reads no local input, so a host or dedicated server fires none of
            // these events.
            if (InstanceFinder.IsServerStarted)
                return;

            Jump();
            Move();
            Reload();

            CursorHandler();
            Shoot();
            SwitchKey();
            PlayerList();
            Settings();
            Exit();

            ChangeTeam();
            ChangeCharacter();
        }

        private void SwitchKey()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
                return;

            // Each number key pressed this frame sets its own flag, so several can be true at once
            // and go out in one event.
            var inputData = new InputData();

            if (Input.GetKeyDown(KeyCode.Alpha1))
                inputData.IsKey1 = true;
            if (Input.GetKeyDown(KeyCode.Alpha2))
                inputData.IsKey2 = true;
            if (Input.GetKeyDown(KeyCode.Alpha3))
                inputData.IsKey3 = true;
            if (inputData.IsKey1 || inputData.IsKey2 || inputData.IsKey3)
                OnSwitchNumberKeyEvent?.Invoke(inputData);

            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // A positive scroll selects the next slot, a negative one the previous; zero does
            // nothing.
            if (scroll != 0)
            {
                if (scroll > 0)
                {
                    OnSwitchNumberNextKeyEvent?.Invoke();
                }
                else
                {
                    OnSwitchNumberPreviousKeyEvent?.Invoke();
                }
            }
        }

        private void PlayerList()
        {
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
                return;

            // The player list is shown only while Tab is held: opened on press, closed on release.
            if (Input.GetKeyDown(KeyCode.Tab))
                InterfaceManager.Instance?.PlayerList?.Enable();

            if (Input.GetKeyUp(KeyCode.Tab))
                InterfaceManager.Instance?.PlayerList?.Disable();
        }

        private void Settings()
        {
            if (Input.GetKeyDown(KeyCode.Period))
            {
                InterfaceManager.Instance?.Setting?.Enable();
                General.CursorHandler.Enable();
            }
        }
        
        private void Exit()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                InterfaceManager.Instance?.Quit?.Enable();
                General.CursorHandler.Enable();
            }
        }

        private void Shoot()
        {
            // Touch shooting fires on the press frame only, while the desktop branch fires
            // OnPressShootEvent every frame the left button is held.
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true)
            {
                if (SimpleInput.GetButtonDown("Fire1"))
                {
                    OnPressShootEvent?.Invoke();
                    _isMoveOrShoot = true;
                }

                if (SimpleInput.GetButtonUp("Fire1"))
                    OnUnPressShootEvent?.Invoke();
            }
            else
            {
                if (Input.GetMouseButton(0))
                {
                    OnPressShootEvent?.Invoke();
                    _isMoveOrShoot = true;
                }

                if (Input.GetMouseButtonUp(0))
                    OnUnPressShootEvent?.Invoke();

                if (Input.GetMouseButtonDown(1))
                    OnRightMouseDownEvent?.Invoke();

                if (Input.GetMouseButtonUp(1))
                    OnRightMouseUpEvent?.Invoke();
            }
        }

        private void Jump()
        {
            // On mobile only the SimpleInput jump button counts.
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true && !SimpleInput.GetButtonDown("Jump"))
                return;

            // On desktop both Space and the touch jump button work.
            if (Input.GetKeyDown(KeyCode.Space) || SimpleInput.GetButtonDown("Jump"))
                OnJumpEvent?.Invoke();
        }

        private void Move()
        {
            bool hasKeyboardInput = Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0;
            bool hasJoystickInput = SimpleInput.GetAxis("Horizontal") != 0 || SimpleInput.GetAxis("Vertical") != 0;
            bool isMobileInput = InterfaceManager.Instance?.MobileInput?.Mobile == true;

            // Both input sources count toward _isMoveOrShoot whatever the platform.
            if (hasKeyboardInput || hasJoystickInput)
                _isMoveOrShoot = true;

            var moveInput = Vector2.zero;
            if (isMobileInput)
            {
                moveInput = new Vector2(SimpleInput.GetAxis("Horizontal"), SimpleInput.GetAxis("Vertical"));
            }
            else
            {
                moveInput = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
            }

            // Raised every frame, including with a zero vector, so listeners also learn when
            // movement stops.
            OnMoveEvent?.Invoke(moveInput);
        }

        private void CursorHandler()
        {
        }

        private void Reload()
        {
            // Same gating as Jump: on mobile only the touch reload button counts.
            if (InterfaceManager.Instance?.MobileInput?.Mobile == true && !SimpleInput.GetButtonDown("Reload"))
                return;

            if (Input.GetKeyDown(KeyCode.R) || SimpleInput.GetButtonDown("Reload"))
                OnReloadEvent?.Invoke();
        }

        private void ChangeTeam()
        {
            if (Input.GetKeyDown(KeyCode.M))
            {
                OnChangeTeamEvent?.Invoke();
                InterfaceManager.Instance?.ChoseTeam.Enable();
                General.CursorHandler.Enable();
            }
        }

        private void ChangeCharacter()
        {
            if (Input.GetKeyDown(KeyCode.Comma))
            {
                if (CanChange())
                {
                    // Passes whether the character panel was already open before this call opens
                    // it.
                    OnChangeCharacterEvent?.Invoke(InterfaceManager.Instance.Character.IsEnable());
                    InterfaceManager.Instance.Character.Enable();
                    General.CursorHandler.Enable();
                }
            }
        }

        /// <summary>
        /// False when InterfaceManager is missing or when no handler is attached to
        /// OnChangeCharacterFunc, since a null invoke does not equal true.
        /// </summary>
        bool CanChange() =>
            InterfaceManager.Instance != null &&
            OnChangeCharacterFunc?.Invoke(_isMoveOrShoot) == true;
    }
}
