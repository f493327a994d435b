// Stand-in for Unity's Object (UnityEngine), for the game's code only.
using System.Linq;
using Stubs;

namespace UnityEngine
{
    public class Object
    {
        static int _ids;
        internal readonly int id = ++_ids;
        internal string _name = "";
        internal bool destroyed, dying;

        public string name
        {
            get => this is Component c ? c.gameObject._name : _name;
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        public int GetInstanceID() => id;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => id;

        static bool Dead(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || Dead(a) && Dead(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        // Deferred to the end of the frame (or t seconds later), as in Unity.
        public static void Destroy(Object obj, float t = 0) => Engine.Destroy(obj, t);

        /// <summary>
        /// A non-root object sends its whole root to the kept scene without a word; Unity warns
        /// that only root objects can be kept this way.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target is Component c ? c.gameObject : target as GameObject;
            if (g != null && !g.asset) g.transform.root.gameObject._scene = Engine.ddol;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, position, rotation);

        // Active objects of the loaded scenes (never prefabs), in creation order.
        public static T FindObjectOfType<T>() where T : Object => Engine.Find(typeof(T), false).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            Engine.Find(typeof(T), includeInactive).OfType<T>().ToArray();
    }
}
