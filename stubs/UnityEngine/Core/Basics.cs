// Stand-in for Unity's Time, Debug and inspector attributes (UnityEngine), for the game's code only.
using System;
using Stubs;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed here; Unity's deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 30;
        public static float time => (float)Engine.Now;
        public static int frameCount => (int)Engine.frame;
    }

    // One line on standard output per call, as it happens.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        public static void LogException(Exception e) =>
            Console.WriteLine("Exception: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n')[0].Trim());

        /// <summary>
        /// Draws nothing; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class SelectionBase : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}

// Named in the game's `using`s only.
namespace UnityEngine.Serialization
{
    public class FormerlySerializedAsAttribute : System.Attribute { }
}
