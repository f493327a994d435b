// Stand-in for Unity's input (UnityEngine: Input, KeyCode), for the game's code only. Fed by the typed commands (Stubs.Commands).
using System.Collections.Generic;

namespace UnityEngine
{
    // The keys the game reads, with Unity's values.
    public enum KeyCode
    {
        Tab = 9, Space = 32, Comma = 44, Period = 46, Alpha0 = 48, Alpha1, Alpha2, Alpha3, M = 109, P = 112, R = 114,
        Mouse0 = 323, Mouse1
    }

    // A key or mouse button pressed before a frame is "down" in that frame only; released, "up" in the next frame.
    // Axes hold their value until changed; one-frame axes (the mouse's) last for the next frame only.
    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _nextDown = new HashSet<KeyCode>(), _nextUp = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static Dictionary<string, float> _frameAxes = new Dictionary<string, float>(), _nextFrameAxes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => _frameAxes.TryGetValue(axisName, out float f) ? f : _axes.TryGetValue(axisName, out float v) ? v : 0f;

        internal static void Press(KeyCode key) { if (_held.Add(key)) _nextDown.Add(key); }
        internal static void Release(KeyCode key) { if (_held.Remove(key)) _nextUp.Add(key); }
        internal static void SetAxis(string axisName, float value) => _axes[axisName] = value;
        internal static void NudgeAxis(string axisName, float value) => _nextFrameAxes[axisName] = value;

        // Engine.OnFrameStart: what was fed since the last frame becomes this frame's input.
        internal static void FrameStart()
        {
            (_down, _nextDown) = (_nextDown, _down);
            (_up, _nextUp) = (_nextUp, _up);
            _nextDown.Clear();
            _nextUp.Clear();
            (_frameAxes, _nextFrameAxes) = (_nextFrameAxes, _frameAxes);
            _nextFrameAxes.Clear();
        }

        internal static void Reset()
        {
            _held.Clear(); _down.Clear(); _up.Clear(); _nextDown.Clear(); _nextUp.Clear();
            _axes.Clear(); _frameAxes.Clear(); _nextFrameAxes.Clear();
        }
    }
}
