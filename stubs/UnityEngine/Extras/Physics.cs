// Stand-in for Unity's physics (UnityEngine: Collider, Rigidbody, Physics, RaycastHit, Collision), for the game's code only.
// Shapes are their world bounds (axis-aligned, rotation ignored); no forces are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        /// <summary>
        /// Zero for boxes and spheres, so they always sit at their object's origin; Unity's
        /// BoxCollider and SphereCollider also have a center property, which this stub lacks.
        /// </summary>
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 WorldSize(Vector3 scale) => Vector3.zero;
        public Bounds bounds
        {
            get
            {
                Vector3 s = Vector3.one;
                for (Transform t = transform; t != null; t = t.parent) s = Vector3.Scale(s, t.localScale);
                s = new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z));
                return new Bounds(transform.position + transform.rotation * Vector3.Scale(LocalCenter, s), WorldSize(s));
            }
        }
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        internal bool Live => this != null && m_Enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Vector3 WorldSize(Vector3 s) => Vector3.Scale(m_Size, s);
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Vector3 WorldSize(Vector3 s) => Vector3.one * (2f * m_Radius * MathF.Max(s.x, MathF.Max(s.y, s.z)));
    }

    // Upright (along Y).
    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        internal override Vector3 LocalCenter => m_Center;
        internal override Vector3 WorldSize(Vector3 s)
        {
            float d = 2f * m_Radius * MathF.Max(s.x, s.z);
            return new Vector3(d, MathF.Max(m_Height * s.y, d), d);
        }
    }

    // Kept values only; nothing is simulated.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        internal Collider m_Collider;
        public Collider collider => m_Collider;
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;
        public Collider collider => m_Collider;
        // The other body's object (its Rigidbody's, else its collider's), as in Unity.
        public GameObject gameObject => m_Collider.attachedRigidbody is Rigidbody r && r != null ? r.gameObject : m_Collider.gameObject;
        /// <summary>
        /// Always one contact point per collision here, while Unity can report several contact
        /// points for one collision.
        /// </summary>
        public ContactPoint[] contacts => m_Contacts;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        private static readonly int[] _ignoreLayers = new int[32];
        private static readonly HashSet<(Collider, Collider)> _ignorePairs = new HashSet<(Collider, Collider)>();
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        private static Dictionary<Collider, Vector3> _lastCenters = new Dictionary<Collider, Vector3>();

        internal static void Reset()
        {
            Array.Clear(_ignoreLayers);
            _ignorePairs.Clear();
            _touching.Clear();
            _lastCenters.Clear();
        }

        /// <summary>
        /// Only turns ignoring on: Unity's version takes a third argument, ignore, defaulting to
        /// true, so it can also turn it off again; here a layer pair stays ignored until Reset.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            _ignoreLayers[layer1] |= 1 << layer2;
            _ignoreLayers[layer2] |= 1 << layer1;
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (_ignoreLayers[layer1] & (1 << layer2)) != 0;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { _ignorePairs.Add((collider1, collider2)); _ignorePairs.Add((collider2, collider1)); }
            else { _ignorePairs.Remove((collider1, collider2)); _ignorePairs.Remove((collider2, collider1)); }
        }

        // Active, enabled colliders of active objects in the loaded scenes, in creation order.
        internal static List<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            // UseGlobal is treated as Collide, which matches Unity only while its
            // queriesHitTriggers setting keeps its default of true; that setting does not exist in
            // this stub.
            bool triggers = q != QueryTriggerInteraction.Ignore;
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) list.Add(c);
            return list;
        }

        // Every hit along the ray, nearest first. A collider holding the origin is not hit, as in Unity.
        private static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var ray = new Ray(origin, direction);
            var hits = new List<RaycastHit>();
            foreach (Collider c in Live(layerMask, q))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                Vector3 p = ray.GetPoint(d);
                hits.Add(new RaycastHit { point = p, distance = d, normal = FaceNormal(b, p - ray.direction * 0.001f), m_Collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // The outward normal of the bounds' face nearest to p.
        internal static Vector3 FaceNormal(Bounds b, Vector3 p)
        {
            Vector3 d = p - b.center, best = Vector3.up;
            float bestGap = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float gap = b.extents[i] - MathF.Abs(d[i]);
                if (gap < bestGap) { bestGap = gap; best = Vector3.zero; best[i] = d[i] < 0 ? -1 : 1; }
            }
            return best;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Hits are copied nearest first, since Cast sorts them; Unity's RaycastNonAlloc makes
            // no promise about the order of its results.
            var hits = Cast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Live(layerMask, queryTriggerInteraction).FindAll(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The orientation argument is ignored and the box stays axis-aligned, whereas Unity
            // rotates the box by it.
            var box = new Bounds(center, halfExtents * 2f);
            return Live(layerMask, queryTriggerInteraction).FindAll(c => c.bounds.Intersects(box)).ToArray();
        }

        // Collision step, run by the player loop after timers and before LateUpdate: every pair of solid
        // colliders that newly touches, with a Rigidbody on at least one side, gets OnCollisionEnter once.
        // A body that moved since the last step is swept from where it was, so fast projectiles do not skip walls.
        internal static void Step()
        {
            // Triggers are left out of the step, so no OnTriggerEnter is sent, and
            // OnCollisionEnter is the only message; Unity also sends OnCollisionStay,
            // OnCollisionExit and the trigger messages.
            List<Collider> all = Live(AllLayers, QueryTriggerInteraction.Ignore);
            Bounds[] bounds = all.ConvertAll(c => c.bounds).ToArray();
            Rigidbody[] bodies = all.ConvertAll(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider, Vector3, Vector3)>();
            var centers = new Dictionary<Collider, Vector3>();
            for (int i = 0; i < all.Count; i++) centers[all[i]] = bounds[i].center;
            for (int i = 0; i < all.Count; i++)
            {
                Collider a = all[i];
                if (bodies[i] == null) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    Collider b = all[j];
                    if (i == j || j < i && bodies[j] != null || bodies[j] == bodies[i]) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || _ignorePairs.Contains((a, b))) continue;
                    if (!Touch(a, bounds[i], bounds[j], out Vector3 point, out Vector3 normal)) continue;
                    now.Add((a, b));
                    if (!_touching.Contains((a, b)) && !_touching.Contains((b, a))) enters.Add((a, b, point, normal));
                }
            }
            _touching = now;
            _lastCenters = centers;
            foreach (var (a, b, point, normal) in enters)
            {
                if (!a.Live || !b.Live) continue;
                Send(a, b, point, normal);
                if (a.Live && b.Live) Send(b, a, point, -normal);
            }
        }

        // a has a Rigidbody; normal points from b towards a.
        private static bool Touch(Collider a, Bounds ba, Bounds bb, out Vector3 point, out Vector3 normal)
        {
            if (ba.Intersects(bb))
            {
                point = bb.ClosestPoint(ba.center);
                normal = FaceNormal(bb, ba.center);
                return true;
            }
            point = normal = Vector3.zero;
            if (!_lastCenters.TryGetValue(a, out Vector3 from) || from == ba.center) return false;
            var grown = new Bounds(bb.center, bb.size + ba.size);
            Vector3 path = ba.center - from;
            if (grown.Contains(from) || !grown.IntersectRay(new Ray(from, path), out float d) || d > path.magnitude) return false;
            Vector3 at = from + path.normalized * d;
            point = bb.ClosestPoint(at);
            normal = FaceNormal(bb, at - path.normalized * 0.001f);
            return true;
        }

        private static void Send(Collider self, Collider other, Vector3 point, Vector3 normal)
        {
            var collision = new Collision
            {
                m_Collider = other,
                m_Contacts = new[] { new ContactPoint { m_Point = point, m_Normal = normal } }
            };
            Stubs.Engine.Send(self.gameObject, "OnCollisionEnter", collision);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Stubs.Engine.Send(body.gameObject, "OnCollisionEnter", collision);
        }
    }
}
