// Stand-in for Unity's physics: box and sphere colliders, ray and sphere queries, rigidbodies with
// forces, gravity and push-out, trigger and collision messages, and a terrain. Plain, not PhysX.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "Bush" };
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider.attachedRigidbody != null ? collider.attachedRigidbody.transform : collider.transform;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public GameObject gameObject => collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.gameObject;
        public Transform transform => gameObject.transform;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Vector3 center;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => enabled && !destroyed && go.activeInHierarchy;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal abstract bool Contains(Vector3 p);
        internal abstract bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 normal);
        internal abstract Vector3 Closest(Vector3 p);
        internal abstract Vector3 Extent { get; }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override Vector3 Extent => Vector3.one * WorldRadius;
        internal override bool Contains(Vector3 p) => (p - WorldCenter).sqrMagnitude < WorldRadius * WorldRadius;
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 d = p - WorldCenter;
            return d.magnitude <= WorldRadius ? p : WorldCenter + d.normalized * WorldRadius;
        }
        internal override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            Vector3 m = o - WorldCenter;
            float r = WorldRadius, b = Vector3.Dot(m, d), c = m.sqrMagnitude - r * r, disc = b * b - c;
            t = 0; normal = Vector3.zero;
            if (disc < 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0) return false;
            normal = (o + d * t - WorldCenter).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        Vector3 Half { get { Vector3 s = Vector3.Scale(transform.lossyScale, size) / 2; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
        Vector3 Local(Vector3 p) => Quaternion.Inverse(transform.rotation) * (p - WorldCenter);
        internal override Vector3 Extent
        {
            get
            {
                Vector3 h = Half, e = Vector3.zero;
                foreach (Vector3 axis in new[] { Vector3.right * h.x, Vector3.up * h.y, Vector3.forward * h.z })
                {
                    Vector3 w = transform.rotation * axis;
                    e += new Vector3(Math.Abs(w.x), Math.Abs(w.y), Math.Abs(w.z));
                }
                return e;
            }
        }
        internal override bool Contains(Vector3 p)
        {
            Vector3 l = Local(p), h = Half;
            return Math.Abs(l.x) < h.x && Math.Abs(l.y) < h.y && Math.Abs(l.z) < h.z;
        }
        internal Vector3 Exit(Vector3 p, out float inside)
        {
            Vector3 l = Local(p), h = Half;
            float[] gap = { h.x - Math.Abs(l.x), h.y - Math.Abs(l.y), h.z - Math.Abs(l.z) }, pos = { l.x, l.y, l.z };
            int axis = gap[0] < gap[1] ? (gap[0] < gap[2] ? 0 : 2) : (gap[1] < gap[2] ? 1 : 2);
            inside = gap[axis];
            Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            return transform.rotation * (pos[axis] < 0 ? -n : n);
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 l = Local(p), h = Half;
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return WorldCenter + transform.rotation * l;
        }
        internal override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 normal)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 lo = Local(o), ld = inv * d, h = Half;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = 0;
            float[] po = { lo.x, lo.y, lo.z }, pd = { ld.x, ld.y, ld.z }, ph = { h.x, h.y, h.z };
            t = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(pd[i]) < 1e-9f)
                {
                    if (Math.Abs(po[i]) > ph[i]) return false;
                    continue;
                }
                float t1 = (-ph[i] - po[i]) / pd[i], t2 = (ph[i] - po[i]) / pd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; }
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0) return false;
            t = near;
            Vector3 n = axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward;
            if (pd[axis] > 0) n = -n;
            normal = transform.rotation * n;
            return true;
        }
    }

    /// <summary>
    /// Its ray test never hits, Contains is always false and no suspension or tyre friction is
    /// simulated, unlike Unity's wheel collider, which models both; its zero extent still lets a
    /// sphere around its center count as touching it.
    /// </summary>
    public class WheelCollider : Collider
    {
        internal override Vector3 Extent => Vector3.zero;
        internal override bool Contains(Vector3 p) => false;
        internal override Vector3 Closest(Vector3 p) => WorldCenter;
        internal override bool Ray(Vector3 o, Vector3 d, out float t, out Vector3 normal) { t = 0; normal = Vector3.zero; return false; }
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 linearVelocity;
        public float linearDamping;
        public bool useGravity = true;
        public bool isKinematic;
        Vector3 pendingVelocity;
        Vector3? moveTo;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingVelocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: pendingVelocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: pendingVelocity += force / mass; break;
                default: pendingVelocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        /// <summary>
        /// The position is ignored here, so no torque or spin results, unlike Unity, which also
        /// turns the body when the force is applied off its center of mass.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) => AddForce(force, mode);
        public void MovePosition(Vector3 position) => moveTo = position;

        internal float Speed => isKinematic ? 0 : (linearVelocity + pendingVelocity).magnitude;

        internal void Integrate(float dt, bool first)
        {
            Vector3? target = first ? moveTo : null;
            if (first) moveTo = null;
            if (isKinematic)
            {
                pendingVelocity = Vector3.zero;
                if (target is Vector3 k) transform.position = k;
                return;
            }
            if (useGravity) linearVelocity += Physics.gravity * dt;
            linearVelocity += pendingVelocity;
            linearVelocity *= 1 / (1 + linearDamping * dt);
            pendingVelocity = Vector3.zero;
            if (target is Vector3 p) transform.position = p;
            else transform.position += linearVelocity * dt;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        const int AllLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> triggers = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        internal static void Reset()
        {
            triggers = new HashSet<(Collider, Collider)>();
            contacts = new HashSet<(Collider, Collider)>();
        }

        /// <summary>
        /// Trigger colliders are always left out here, so raycasts and OverlapSphere never report
        /// them, unlike Unity, where queries hit triggers by default.
        /// </summary>
        static IEnumerable<Collider> Solid(int mask)
        {
            foreach (Collider c in Host.FindAll<Collider>())
                if (c.Live && !c.isTrigger && (mask & (1 << c.go.layer)) != 0) yield return c;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
            => Cast(Solid(layerMask), origin, direction, out hitInfo, maxDistance);

        /// <summary>The static ground under a point: solid colliders without a rigidbody, what a navigation mesh is baked from.</summary>
        internal static bool Ground(Vector3 point, out RaycastHit hitInfo)
            => Cast(Solid(AllLayers).Where(c => c.attachedRigidbody == null), point, Vector3.down, out hitInfo, Mathf.Infinity);

        static bool Cast(IEnumerable<Collider> colliders, Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return false;
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in colliders)
            {
                if (c.Contains(origin) || !c.Ray(origin, d, out float t, out Vector3 n) || t > best) continue;
                best = t;
                found = true;
                hitInfo = new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c };
            }
            return found;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = AllLayers)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var list = new List<Collider>();
            foreach (Collider c in Solid(layerMask))
                if ((c.Closest(position) - position).magnitude <= radius) list.Add(c);
            return list.ToArray();
        }

        static bool Overlap(Collider a, Collider b, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = 0;
            Vector3 ea = a.Extent, eb = b.Extent, ca = a.WorldCenter, cb = b.WorldCenter;
            if (Math.Abs(ca.x - cb.x) > ea.x + eb.x || Math.Abs(ca.y - cb.y) > ea.y + eb.y || Math.Abs(ca.z - cb.z) > ea.z + eb.z) return false;
            if (a is SphereCollider || b is SphereCollider)
            {
                bool flip = !(a is SphereCollider);
                var s = (SphereCollider)(flip ? b : a);
                Collider o = flip ? a : b;
                Vector3 sc = s.WorldCenter;
                float r = s.WorldRadius;
                if (o is SphereCollider os)
                {
                    Vector3 d = sc - os.WorldCenter;
                    depth = r + os.WorldRadius - d.magnitude;
                    normal = d.magnitude > 1e-6f ? d.normalized : Vector3.up;
                }
                else if (o is BoxCollider box && box.Contains(sc))
                {
                    normal = box.Exit(sc, out float inside);
                    depth = inside + r;
                }
                else
                {
                    Vector3 d = sc - o.Closest(sc);
                    depth = r - d.magnitude;
                    normal = d.magnitude > 1e-6f ? d.normalized : Vector3.up;
                }
                if (flip) normal = -normal;
                return depth > 0;
            }
            // two boxes: their world-aligned bounds
            float[] over = { ea.x + eb.x - Math.Abs(ca.x - cb.x), ea.y + eb.y - Math.Abs(ca.y - cb.y), ea.z + eb.z - Math.Abs(ca.z - cb.z) };
            // Because the bounds are world-aligned, two rotated boxes can be pushed apart where
            // Unity's exact box test would find no contact.
            int axis = over[0] < over[1] ? (over[0] < over[2] ? 0 : 2) : (over[1] < over[2] ? 1 : 2);
            depth = over[axis];
            float sign = (axis == 0 ? ca.x - cb.x : axis == 1 ? ca.y - cb.y : ca.z - cb.z) < 0 ? -1 : 1;
            normal = (axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward) * sign;
            return true;
        }

        /// <summary>One physics step, split into up to ten sub-steps of 0.1 m of travel, so that a fast candy meets what it passes;
        /// what begins to touch in a sub-step is told at once, what stays or parts at the end of the step.</summary>
        internal static void Step(float dt)
        {
            var bodies = Host.FindAll<Rigidbody>();
            float fastest = 0;
            foreach (Rigidbody r in bodies) fastest = Math.Max(fastest, r.Speed);
            int steps = Math.Clamp((int)Math.Ceiling(fastest * dt / 0.1f), 1, 10);
            var nowTriggers = new HashSet<(Collider, Collider)>();
            var nowContacts = new HashSet<(Collider, Collider)>();
            for (int step = 0; step < steps; step++)
            {
                foreach (Rigidbody r in bodies) r.Integrate(dt / steps, step == 0);
                var begun = new List<(Collider a, Collider b, string message, Vector3 velocity)>();
                Collide(nowTriggers, nowContacts, begun);
                Deliver(begun);
            }
            // Only triggers get Stay and Exit messages; solid contacts get OnCollisionEnter alone,
            // unlike Unity, which also sends OnCollisionStay and OnCollisionExit.
            var ended = new List<(Collider a, Collider b, string message, Vector3 velocity)>();
            foreach (var pair in nowTriggers)
                if (triggers.Contains(pair)) ended.Add((pair.Item1, pair.Item2, "OnTriggerStay", Vector3.zero));
            foreach (var pair in triggers)
                if (!nowTriggers.Contains(pair) && pair.Item1.Live && pair.Item2.Live) ended.Add((pair.Item1, pair.Item2, "OnTriggerExit", Vector3.zero));
            triggers = nowTriggers;
            contacts = nowContacts;
            Deliver(ended);
        }

        static void Collide(HashSet<(Collider, Collider)> nowTriggers, HashSet<(Collider, Collider)> nowContacts, List<(Collider, Collider, string, Vector3)> begun)
        {
            var all = new List<(Collider collider, Rigidbody body, bool moving)>();
            foreach (Collider c in Host.FindAll<Collider>())
                if (c.Live)
                {
                    Rigidbody r = c.attachedRigidbody;
                    all.Add((c, r, r != null));
                }
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (a, ra, ma) = all[i];
                    var (b, rb, mb) = all[j];
                    if (!ma && !mb || ra == rb || !Overlap(a, b, out Vector3 n, out float depth)) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (nowTriggers.Add((a, b)) && !triggers.Contains((a, b))) begun.Add((a, b, "OnTriggerEnter", Vector3.zero));
                        continue;
                    }
                    bool da = ma && !ra.isKinematic, db = mb && !rb.isKinematic;
                    if (!da && !db) continue;
                    Vector3 va = ma ? ra.linearVelocity : Vector3.zero, vb = mb ? rb.linearVelocity : Vector3.zero;
                    if (nowContacts.Add((a, b)) && !contacts.Contains((a, b))) begun.Add((a, b, "OnCollisionEnter", va - vb));
                    // Two dynamic bodies each take half the depth whatever their masses, unlike
                    // Unity, where the lighter body gives way more.
                    float share = da && db ? 0.5f : 1;
                    if (da) PushOut(ra, n, depth * share);
                    if (db) PushOut(rb, -n, depth * share);
                }
        }

        static void Deliver(List<(Collider a, Collider b, string message, Vector3 velocity)> events)
        {
            foreach (var (a, b, message, velocity) in events)
            {
                Deliver(a, b, message, velocity);
                Deliver(b, a, message, -velocity);
            }
        }

        /// <summary>
        /// Only the inward part of the velocity is removed, with no bounce or friction, unlike
        /// Unity, where physic materials add both and the default material has friction.
        /// </summary>
        static void PushOut(Rigidbody r, Vector3 normal, float depth)
        {
            r.transform.position += normal * depth;
            float into = Vector3.Dot(r.linearVelocity, normal);
            if (into < 0) r.linearVelocity -= normal * into;
        }

        static void Deliver(Collider self, Collider other, string message, Vector3 velocity)
        {
            object arg = message == "OnCollisionEnter" ? new Collision { collider = other, relativeVelocity = velocity } : other;
            Host.SendToObject(self.gameObject, message, arg);
            Rigidbody r = self.attachedRigidbody;
            if (r != null && r.gameObject != self.gameObject) Host.SendToObject(r.gameObject, message, arg);
        }
    }

    public class TerrainLayer { public Texture diffuseTexture; }

    public class TerrainData
    {
        public Vector3 size;
        public TerrainLayer[] terrainLayers = new TerrainLayer[0];
        float[,,] maps = new float[1, 1, 1];
        public int alphamapWidth => maps.GetLength(1);
        public int alphamapHeight => maps.GetLength(0);

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            // Only the whole map from offset zero can be written here, unlike Unity, which writes
            // the given sub-rectangle at the offset.
            if (x != 0 || y != 0) throw new NotSupportedException("the stand-in sets the whole alphamap");
            maps = (float[,,])map.Clone();
        }

        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            int layers = maps.GetLength(2);
            var result = new float[height, width, layers];
            for (int j = 0; j < height; j++)
                for (int i = 0; i < width; i++)
                    for (int l = 0; l < layers; l++)
                        result[j, i, l] = maps[Math.Clamp(y + j, 0, alphamapHeight - 1), Math.Clamp(x + i, 0, alphamapWidth - 1), l];
            return result;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
    }
}
