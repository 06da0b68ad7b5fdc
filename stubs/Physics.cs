// Stand-in of the Unity engine's physics (colliders, rigidbodies, raycasts, trigger and collision
// messages): just what the Welnerix scripts call, done plainly. It is not Unity. Shapes are tested by
// their world bounding boxes (spheres as spheres), bodies move by their velocity and gravity only,
// and touching bodies are not pushed apart.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [NonSerialized] internal readonly int id = Physics.NextId();
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return Box(LocalCenter, LocalSize); } }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalSize { get { return Vector3.one; } }
        internal bool Live { get { return !destroyed && enabled && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>World AABB of a local box, through the transform's position, rotation and scale.</summary>
        internal Bounds Box(Vector3 center, Vector3 size)
        {
            Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
            Vector3 pos = transform.position, scale = transform.lossyScale;
            Quaternion rot = transform.rotation;
            for (int i = 0; i < 8; i++)
            {
                Vector3 c = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 p = pos + rot * Vector3.Scale(scale, c);
                lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
                hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
            }
            return new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        /// <summary>Does this shape touch a sphere? Boxes test their AABB's closest point.</summary>
        internal virtual bool TouchesSphere(Vector3 c, float r) { return (Physics.Closest(bounds, c) - c).sqrMagnitude <= r * r; }
        /// <summary>
        /// Any shape other than a sphere meets another only through its world axis-aligned box. A
        /// rotated box, a capsule or a mesh can therefore touch things past its real outline,
        /// unlike Unity, which tests the actual shapes.
        /// </summary>
        internal virtual bool Touches(Collider o) { return o is SphereCollider ? o.Touches(this) : bounds.Intersects(o.bounds); }

        /// <summary>Ray against the shape; a ray that starts inside it does not hit it, as in Unity.</summary>
        internal virtual bool Cast(Ray ray, float max, out float dist, out Vector3 normal)
        {
            return Physics.CastBox(bounds, ray, max, out dist, out normal);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return size; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalSize { get { return Vector3.one * (radius * 2f); } }
        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override bool TouchesSphere(Vector3 c, float r) { float d = WorldRadius + r; return (WorldCenter - c).sqrMagnitude <= d * d; }
        internal override bool Touches(Collider o) { return o.TouchesSphere(WorldCenter, WorldRadius); }
        internal override bool Cast(Ray ray, float max, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            Vector3 c = WorldCenter, oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
            if (q <= 0f) return false;
            float disc = b * b - q;
            if (disc < 0f || b > 0f) return false;
            dist = -b - MathF.Sqrt(disc);
            if (dist > max) return false;
            normal = (ray.GetPoint(dist) - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Vector3 LocalCenter { get { return center; } }
        /// <summary>
        /// The capsule is treated as the box that encloses it, with its long side along the axis
        /// named by direction (0 x, 1 y, 2 z). For example, radius 0.5, height 2 and direction 1
        /// give a 1 by 2 by 1 box. Unity instead collides against the rounded capsule itself.
        /// </summary>
        internal override Vector3 LocalSize
        {
            get
            {
                float d = radius * 2f, h = Math.Max(height, d);
                return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
            }
        }
    }

    /// <summary>The box of the MeshFilter's mesh bounds, else a unit box: the triangles are not read.</summary>
    public class MeshCollider : Collider
    {
        /// <summary>
        /// Only the mesh's bounding box is used, and the MeshFilter's sharedMesh is the only source
        /// read. Unity's MeshCollider tests the mesh's triangles, or their convex hull when it is
        /// convex.
        /// </summary>
        Mesh Shape { get { MeshFilter f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
        internal override Vector3 LocalCenter { get { Mesh m = Shape; return m != null ? m.bounds.center : Vector3.zero; } }
        internal override Vector3 LocalSize { get { Mesh m = Shape; return m != null ? m.bounds.size : Vector3.one; } }
    }

    public class Rigidbody : Component
    {
        [NonSerialized] public Vector3 velocity;
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void MovePosition(Vector3 p) { transform.position = p; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / m); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / m; break;
                default: velocity += force; break;
            }
        }
        /// <summary>The linear part only: bodies do not spin here.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) { AddForce(force, mode); }

        /// <summary>A push away from the point (lowered by upwardsModifier), falling off linearly to zero at radius (radius 0: no falloff).</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = position;
            float dist = (p - explosionPosition).magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            Vector3 dir = p - (explosionPosition - Vector3.up * upwardsModifier);
            AddForce((dir.sqrMagnitude > 0f ? dir.normalized : Vector3.up) * f, mode);
        }

        internal void Integrate(float dt, List<Collider> solids, Dictionary<Collider, Bounds> box)
        {
            if (isKinematic) return;
            float lift;
            if (useGravity && velocity.y <= 0f && Supported(solids, box, out lift))
            {
                velocity.y = 0f;
                transform.position += Vector3.up * lift;
            }
            else if (useGravity) velocity += Physics.gravity * dt;
            transform.position += velocity * dt;
        }

        /// <summary>Resting on something: one of its solid colliders touches a solid collider of another body whose
        /// top is below the collider's middle; lift is how far it has sunk into the highest such top.</summary>
        bool Supported(List<Collider> solids, Dictionary<Collider, Bounds> box, out float lift)
        {
            bool found = false;
            lift = 0f;
            foreach (Collider own in solids)
            {
                if (own.attachedRigidbody != this) continue;
                Bounds b = box[own];
                foreach (Collider o in solids)
                {
                    Bounds ob = box[o];
                    if (o == own || ob.max.y > b.center.y || !ob.Intersects(b) || o.attachedRigidbody == this || !own.Touches(o)) continue;
                    found = true;
                    lift = Math.Max(lift, ob.max.y - b.min.y);
                }
            }
            return found;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        /// <summary>The hit rigidbody's transform, else the collider's, as in Unity.</summary>
        public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
    }

    /// <summary>What OnCollisionEnter/Stay/Exit get: the other side of the contact.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { Rigidbody r = rigidbody; return r != null ? r.transform : collider.transform; } }
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }

        internal Collision(Collider self, Collider other)
        {
            collider = other;
            Rigidbody a = self.attachedRigidbody, b = other.attachedRigidbody;
            relativeVelocity = (b != null ? b.velocity : Vector3.zero) - (a != null ? a.velocity : Vector3.zero);
            Bounds sb = self.bounds, ob = other.bounds;
            Vector3 lo = new Vector3(Math.Max(sb.min.x, ob.min.x), Math.Max(sb.min.y, ob.min.y), Math.Max(sb.min.z, ob.min.z));
            Vector3 hi = new Vector3(Math.Min(sb.max.x, ob.max.x), Math.Min(sb.max.y, ob.max.y), Math.Min(sb.max.z, ob.max.z));
            // The normal is along the axis of least overlap, pointing from the other collider toward this one.
            Vector3 pen = hi - lo, d = sb.center - ob.center;
            Vector3 n = pen.x <= pen.y && pen.x <= pen.z ? new Vector3(Math.Sign(d.x), 0, 0)
                      : pen.y <= pen.z ? new Vector3(0, Math.Sign(d.y), 0) : new Vector3(0, 0, Math.Sign(d.z));
            if (n.sqrMagnitude == 0f) n = Vector3.up;
            // Exactly one contact is reported, placed at the middle of the two boxes' overlap.
            // Unity reports the contact points found between the real shapes, which can be
            // several.
            contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n, thisCollider = self, otherCollider = other } };
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits.OrderBy(h => h.distance).First() : default(RaycastHit);
            return hits.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        }

        /// <summary>Every collider the ray enters (triggers too), in no promised order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude == 0f) return hits.ToArray();
            foreach (Collider c in Live<Collider>())
            {
                float d; Vector3 n;
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Cast(ray, maxDistance, out d, out n))
                    hits.Add(new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Live<Collider>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.TouchesSphere(position, radius)).ToArray();
        }

        internal static Vector3 Closest(Bounds b, Vector3 p)
        {
            Vector3 lo = b.min, hi = b.max;
            return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
        }

        internal static bool CastBox(Bounds b, Ray ray, float max, out float dist, out Vector3 normal)
        {
            dist = 0f; normal = Vector3.zero;
            if (b.Contains(ray.origin)) return false;
            Vector3 o = ray.origin, dir = ray.direction, lo = b.min, hi = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(o, i), di = Axis(dir, i);
                if (Math.Abs(di) < 1e-12f) { if (oi < Axis(lo, i) || oi > Axis(hi, i)) return false; continue; }
                float t1 = (Axis(lo, i) - oi) / di, t2 = (Axis(hi, i) - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    float s = di > 0 ? -1f : 1f;
                    normal = i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmin < 0f || tmin > max) return false;
            dist = tmin;
            return true;
        }
        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        internal static List<T> Live<T>() where T : Component
        {
            return GameObject.all.ToArray().Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).Where(c => !c.destroyed && IsLive(c)).ToList();
        }
        static bool IsLive(Component c) { return c is Collider ? ((Collider)c).Live : !(c is Collider2D) || ((Collider2D)c).isActiveAndEnabled; }

        // Overlapping pairs from the last step; kind 0: trigger, 1: collision, 2: 2D trigger.
        static HashSet<(Component, Component, int)> touching = new HashSet<(Component, Component, int)>();

        /// <summary>One physics step: navigation, bodies moving, then the enter/stay/exit messages of overlaps.</summary>
        internal static void Step(float dt)
        {
            NavMeshAgent.StepAll(dt);
            List<Collider> cols = Live<Collider>();
            List<Collider> solids = cols.Where(c => !c.isTrigger).ToList();
            Dictionary<Collider, Bounds> box = cols.ToDictionary(c => c, c => c.bounds);
            foreach (Rigidbody body in Live<Rigidbody>()) body.Integrate(dt, solids, box);
            Bounds[] bx = cols.Select(c => c.bounds).ToArray();
            Rigidbody[] bodies = cols.Select(c => c.attachedRigidbody).ToArray();

            // Only pairs with a body on at least one side can report: each such pair is looked at once.
            HashSet<(Component, Component, int)> now = new HashSet<(Component, Component, int)>();
            for (int i = 0; i < cols.Count; i++)
            {
                if (ReferenceEquals(bodies[i], null)) continue;
                for (int j = 0; j < cols.Count; j++)
                {
                    Rigidbody ra = bodies[i], rb = bodies[j];
                    if (j == i || (!ReferenceEquals(rb, null) && (j < i || ra == rb))) continue;
                    Collider a = cols[i], b = cols[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && ra.isKinematic && (ReferenceEquals(rb, null) || rb.isKinematic)) continue;
                    if (bx[i].Intersects(bx[j]) && a.Touches(b)) now.Add(Key(a, b, trigger ? 0 : 1));
                }
            }
            List<Collider2D> cols2 = Live<Collider2D>();
            for (int i = 0; i < cols2.Count; i++)
                for (int j = i + 1; j < cols2.Count; j++)
                {
                    Collider2D a = cols2[i], b = cols2[j];
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // Pairs where neither collider is a trigger are skipped, so
                    // OnCollisionEnter2D, Stay and Exit are never sent here. Unity reports
                    // collisions between two non-trigger 2D colliders when a rigidbody is
                    // involved.
                    if (!(a.isTrigger || b.isTrigger) || (ra == null && rb == null) || (ra != null && ra == rb)) continue;
                    if (Physics2D.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    if (ba.min.x <= bb.max.x && ba.max.x >= bb.min.x && ba.min.y <= bb.max.y && ba.max.y >= bb.min.y) now.Add(Key(a, b, 2));
                }

            List<(Component, Component, int, string)> events = new List<(Component, Component, int, string)>();
            foreach (var p in touching) if (!now.Contains(p)) events.Add((p.Item1, p.Item2, p.Item3, "Exit"));
            foreach (var p in now) events.Add((p.Item1, p.Item2, p.Item3, touching.Contains(p) ? "Stay" : "Enter"));
            touching = now;
            foreach (var e in events)
            {
                if (e.Item3 == 1)
                {
                    Collider a = (Collider)e.Item1, b = (Collider)e.Item2;
                    Send(a, "OnCollision" + e.Item4, new Collision(a, b));
                    Send(b, "OnCollision" + e.Item4, new Collision(b, a));
                }
                else
                {
                    string msg = "OnTrigger" + e.Item4 + (e.Item3 == 2 ? "2D" : "");
                    Send(e.Item1, msg, e.Item2);
                    Send(e.Item2, msg, e.Item1);
                }
            }
        }

        static (Component, Component, int) Key(Component a, Component b, int kind)
        {
            return Id(a) <= Id(b) ? (a, b, kind) : (b, a, kind);
        }
        static int Id(Component c) { return c is Collider ? ((Collider)c).id : ((Collider2D)c).id; }
        static int lastId;
        internal static int NextId() { return ++lastId; }

        /// <summary>Sends a message to every script of the collider's object and of its rigidbody's object, disabled scripts too.</summary>
        static void Send(Component collider, string message, object arg)
        {
            if (collider.destroyed) return;
            Component body = collider is Collider ? (Component)((Collider)collider).attachedRigidbody : ((Collider2D)collider).attachedRigidbody;
            List<GameObject> targets = new List<GameObject> { collider.gameObject };
            if (body != null && body.gameObject != collider.gameObject) targets.Add(body.gameObject);
            foreach (GameObject g in targets)
            {
                if (g == null || !g.activeInHierarchy) continue;
                foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToArray()) if (!m.destroyed) Lifecycle.Call(m, message, arg);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        [NonSerialized] internal readonly int id = Physics.NextId();
        public bool isTrigger;
        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
        /// <summary>
        /// A 2D collider type that does not override this is a point of zero size at its object's
        /// position. Unity's Collider2D.bounds covers the shape's full extent in the world.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset = Vector2.zero;
        public Vector2 size = new Vector2(1f, 1f);

        /// <summary>The world box around the rotated, scaled rectangle; flat in z at the object's depth.</summary>
        public override Bounds bounds
        {
            get
            {
                float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 p = transform.TransformPoint(new Vector3(offset.x + size.x * ((i & 1) == 0 ? -0.5f : 0.5f), offset.y + size.y * ((i & 2) == 0 ? -0.5f : 0.5f), 0f));
                    x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
                }
                return new Bounds(new Vector3((x0 + x1) / 2f, (y0 + y1) / 2f, transform.position.z), new Vector3(x1 - x0, y1 - y0, 0f));
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic;
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public Collider2D collider;
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { Rigidbody2D r = rigidbody; return r != null ? r.transform : collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = Physics.DefaultRaycastLayers;
        static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { ignored[layer1, layer2] = ignored[layer2, layer1] = ignore; }
        internal static bool GetIgnoreLayerCollision(int layer1, int layer2) { return ignored[layer1, layer2]; }

        /// <summary>The nearest 2D collider along the ray; one that holds the origin is hit at distance 0, so a zero direction finds the collider under the point.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = default(RaycastHit2D);
            float len = MathF.Sqrt(direction.x * direction.x + direction.y * direction.y);
            float dx = len > 0f ? direction.x / len : 0f, dy = len > 0f ? direction.y / len : 0f;
            foreach (Collider2D c in Physics.Live<Collider2D>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float t0 = 0f, t1 = distance;
                if (!Slab(origin.x, dx, b.min.x, b.max.x, ref t0, ref t1) || !Slab(origin.y, dy, b.min.y, b.max.y, ref t0, ref t1)) continue;
                if (best.collider != null && t0 >= best.distance) continue;
                // The hit's normal stays zero here, unlike Unity, which gives the surface normal
                // at the hit point.
                best = new RaycastHit2D { collider = c, distance = t0, point = new Vector2(origin.x + dx * t0, origin.y + dy * t0) };
            }
            return best;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-12f) return o >= lo && o <= hi;
            float a = (lo - o) / d, b = (hi - o) / d;
            t0 = Math.Max(t0, Math.Min(a, b));
            t1 = Math.Min(t1, Math.Max(a, b));
            return t0 <= t1;
        }
    }
}
