/*
 * Event contract for an input source covering shooting, reloading, right mouse, jumping, movement,
 * weapon-slot keys, team and character changes and cursor toggling, with InputData flagging three
 * number keys.
 */
using System;
using UnityEngine;

namespace Online.Player
{
    public interface IInputHandler
    {
        public event Action OnPressShootEvent;
        public event Action OnUnPressShootEvent;
        public event Action OnReloadEvent;
        public event Action OnRightMouseDownEvent;
        public event Action OnRightMouseUpEvent;
        public event Action OnJumpEvent;
        public event Action<InputData> OnSwitchNumberKeyEvent;
        public event Action OnSwitchNumberNextKeyEvent;
        public event Action OnSwitchNumberPreviousKeyEvent;
        public event Action<Vector2> OnMoveEvent;
        public event Action OnChangeTeamEvent;
        /// <summary>
        /// Unlike the other events, this one returns a bool; with several subscribers, a plain
        /// invoke returns only the last handler's result.
        /// </summary>
        public event Func<bool, bool> OnChangeCharacterFunc;
        public event Action<bool> OnChangeCharacterEvent;
        public event Action OnCursorEnableEvent;
        public event Action OnCursorDisableEvent;
    }

    public struct InputData
    {
        public bool IsKey1;
        public bool IsKey2;
        public bool IsKey3;
    }
}
