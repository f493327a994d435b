// Stand-in for Unity's serializer as Instantiate uses it (UnityEngine), for the game's code only.
// Copies fields that are public or [SerializeField] (also [field: SerializeField] backing fields), not readonly
// or [NonSerialized]: Objects inside the cloned hierarchy point at the clones, others are kept; arrays, List<T>,
// structs and [Serializable] classes are copied by value. Other fields keep what the constructor gave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Stubs;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is Component c ? c.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Object, Object)>();
            GameObject root = Tree(src, map, pairs);
            foreach ((Object a, Object b) in pairs) CopyFields(a, b, map);
            root._name = src._name + "(Clone)";
            Transform t = root.transform, st = src.transform;
            if (parent != null) t.Link(parent);
            if (parent == null) { t.position = st.position; t.rotation = st.rotation; }
            if (position != null) { t.position = position.Value; t.rotation = rotation; }
            foreach (Object o in map.Values)
                if (o is GameObject g) g.loopContext = LoopContext.Current;
            Engine.Refresh(root, true);
            return map[original];
        }

        static GameObject Tree(GameObject s, Dictionary<Object, Object> map, List<(Object, Object)> pairs)
        {
            var d = new GameObject(s._name) { _active = s._active, layer = s.layer };
            map[s] = d;
            Engine.Attach(d, s.transform.GetType());
            Transform st = s.transform, dt = d.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            map[st] = dt;
            pairs.Add((st, dt));
            foreach (Component c in s.comps)
            {
                if (c is Transform) continue;
                Component n = Engine.Attach(d, c.GetType());
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform ch in st.children) Tree(ch.gameObject, map, pairs).transform.Link(dt);
            return d;
        }

        static void CopyFields(object a, object b, Dictionary<Object, Object> map)
        {
            for (Type t = a.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) &&
                 t != typeof(Transform) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serialized(f.FieldType) &&
                        (f.IsPublic || f.IsDefined(typeof(SerializeField))) &&
                        Copy(f.GetValue(a), f.GetValue(b), map, out object v))
                        f.SetValue(b, v);
        }

        static bool Serialized(Type t)
        {
            // Nested arrays and lists pass this check and get copied, whereas Unity's serializer
            // skips them.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) ||
                   t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool Copy(object v, object existing, Dictionary<Object, Object> map, out object r)
        {
            r = v;
            // A null stays null here, even in a [Serializable] class, array or list field, which
            // Unity's serializer fills with a new instance or an empty collection.
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return true;
            if (v is Object o) { r = map.TryGetValue(o, out Object m) ? m : o; return true; }
            // The runtime type is copied, so a subclass instance stays a subclass; Unity's
            // serializer, without [SerializeReference], rebuilds the field as its declared type.
            Type t = v.GetType();
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (Copy(a.GetValue(i), null, map, out object x)) n.SetValue(x, i);
                r = n;
                return true;
            }
            if (v is IList l && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in l)
                    n.Add(Copy(e, null, map, out object x) ? x : null);
                r = n;
                return true;
            }
            if (t.IsValueType) r = System.Runtime.CompilerServices.RuntimeHelpers.GetObjectValue(v);
            else if (existing != null && existing.GetType() == t) r = existing;
            else if (t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) is ConstructorInfo ctor) r = ctor.Invoke(null);
            else return false;
            CopyFields(v, r, map);
            return true;
        }
    }
}
