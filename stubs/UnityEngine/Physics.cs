// Plain stand-in for the Unity engine API: Rigidbody, colliders with world-space axis-aligned bounds, trigger and
// collision callbacks from overlapping bounds, and Physics.Raycast against those bounds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;

        // Velocity only: no gravity or contact response in this stand-in (driving is placed by the host).
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
        }
    }

    public abstract partial class Collider : Component
    {
        internal bool enabledField = true;
        public bool enabled { get { return enabledField; } set { enabledField = value; } }
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public abstract Bounds bounds { get; }
        /// <summary>
        /// Boxes are tested by their world axis-aligned bounds, so a rotated box touches and is hit
        /// by rays across its whole enclosing box. Unity uses the oriented box shape.
        /// </summary>
        internal virtual bool Overlaps(Collider other) => bounds.Intersects(other.bounds);
        internal virtual float? Raycast(Vector3 o, Vector3 d) => Physics.RayBox(bounds, o, d);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));
        internal override bool Overlaps(Collider other) => other is SphereCollider s
            ? (s.WorldCenter - WorldCenter).magnitude <= s.WorldRadius + WorldRadius
            : other.bounds.SqrDistance(WorldCenter) <= WorldRadius * WorldRadius;
        internal override float? Raycast(Vector3 o, Vector3 d)
        {
            Vector3 oc = o - WorldCenter;
            float b = Vector3.Dot(oc, d), c = oc.sqrMagnitude - WorldRadius * WorldRadius, disc = b * b - c;
            if (c <= 0 || disc < 0) return null;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0) return null;
            return t;
        }
    }

    public partial class Collision { }

    public partial struct RaycastHit
    {
        public Collider collider { get; internal set; }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => touching.Clear();

        static List<Collider> Active() => Scene.LiveComponents<Collider>().Where(c => c.enabled).ToList();

        // One physics step: bodies move by their velocity, then overlaps that began or ended raise the callbacks.
        internal static void Simulate(float dt)
        {
            foreach (Rigidbody rb in Scene.LiveComponents<Rigidbody>()) rb.Integrate(dt);
            List<Collider> cols = Active();
            Bounds[] bs = cols.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = cols.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    // Any pair with at least one Rigidbody goes on here, kinematic or not. Unity
                    // sends collision messages only when one body is non-kinematic, while trigger
                    // messages need only a Rigidbody.
                    if ((ra == null && rb == null) || ra == rb || !bs[i].Intersects(bs[j])) continue;
                    if ((a is SphereCollider || b is SphereCollider) && !a.Overlaps(b)) continue;
                    now.Add((a, b));
                    if (!touching.Contains((a, b))) Contact(a, b, true);
                }
            foreach (var pair in touching.ToList())
                if (!now.Contains(pair) && pair.Item1 && pair.Item2 && cols.Contains(pair.Item1) && cols.Contains(pair.Item2))
                    Contact(pair.Item1, pair.Item2, false);
            touching.Clear();
            touching.UnionWith(now);
        }

        /// <summary>
        /// Only Enter and Exit are raised here. Unity also sends OnTriggerStay and OnCollisionStay
        /// each step and fills Collision with contact data, which this stub's Collision lacks.
        /// </summary>
        static void Contact(Collider a, Collider b, bool enter)
        {
            if (a.isTrigger || b.isTrigger)
            {
                string msg = enter ? "OnTriggerEnter" : "OnTriggerExit";
                Send(a, msg, b);
                Send(b, msg, a);
                return;
            }
            string m = enter ? "OnCollisionEnter" : "OnCollisionExit";
            Send(a, m, new Collision());
            Send(b, m, new Collision());
        }


        // To the collider's object and, if different, the object of its attached Rigidbody; disabled scripts too.
        static void Send(Collider c, string message, object arg)
        {
            var targets = new List<GameObject> { c.gameObject };
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject g in targets)
                foreach (MonoBehaviour mb in g.GetComponents<MonoBehaviour>())
                    if (mb.awoken && !mb.destroyed) Scene.Call(mb, message, arg);
        }

        /// <summary>
        /// hitInfo carries only the collider here. Unity's RaycastHit also gives the point, normal
        /// and distance.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            Vector3 d = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in Active())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float? t = c.Raycast(origin, d);
                if (t == null || t.Value > best) continue;
                best = t.Value;
                found = true;
                hitInfo = new RaycastHit { collider = c };
            }
            return found;
        }

        // Ray against a box (slab test); a ray starting inside the box does not hit it.
        internal static float? RayBox(Bounds b, Vector3 o, Vector3 d)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return null;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
            }
            if (tmin > tmax || tmin < 0) return null;
            return tmin;
        }
    }
}
