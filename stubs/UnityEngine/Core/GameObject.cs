// Stand-in for Unity's GameObject (UnityEngine), for the game's code only.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool _active = true, asset;
        internal Scene _scene;
        internal int loopContext;
        internal bool contextPinned;
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer;

        public GameObject(string name)
        {
            _name = name;
            comps.Add(new Transform { gameObject = this });
            loopContext = LoopContext.Current;
            _scene = Engine.active;
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)comps[0];
        public Scene scene => transform.root.gameObject._scene;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value)
                foreach (GameObject g in Walk(true))
                    if (!g.contextPinned) g.loopContext = LoopContext.Current;
            if (_active == value) return;
            _active = value;
            Engine.Refresh(this, true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            Component c = Engine.Attach(this, type);
            Engine.Refresh(this, false);
            return c;
        }

        public Component GetComponent(Type type) => comps.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() =>
            Walk(false).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (T c in t.gameObject.comps.OfType<T>()) return c;
            return default;
        }

        // This object and its descendants, depth first; inactive branches skipped unless includeInactive.
        internal List<GameObject> Walk(bool includeInactive, List<GameObject> acc = null, bool top = true)
        {
            acc ??= new List<GameObject>();
            if (!includeInactive && !(top ? activeInHierarchy : _active)) return acc;
            acc.Add(this);
            foreach (Transform c in transform.children) c.gameObject.Walk(includeInactive, acc, false);
            return acc;
        }
    }
}
