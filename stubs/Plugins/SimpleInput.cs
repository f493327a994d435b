// Stand-in for SimpleInput's virtual axes and buttons (SimpleInputNamespace), for the game's code only.
namespace SimpleInputNamespace
{
    /// <summary>The on-screen controls; none are shown here, so every axis and button is at rest.</summary>
    public static class SimpleInput
    {
        public static float GetAxis(string axis) => 0f;
        public static bool GetButtonDown(string button) => false;
        public static bool GetButtonUp(string button) => false;
    }
}
