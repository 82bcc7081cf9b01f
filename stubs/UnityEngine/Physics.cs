// Stand-in for Unity's physics engine: rigidbodies, box and sphere colliders along the world axes, contacts with
// their collision and trigger messages, and ray queries. Colliders without a rigidbody sit in a uniform grid
// (their world boxes cached until their transform's WorldStamp changes); rays walk that grid cell by cell.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1;
        public bool useGravity = true;
        internal Vector3 force;

        /// <summary>During the next physics step velocity grows by force / mass × step.</summary>
        public void AddForce(Vector3 force) { this.force += force; }

        internal override void OnAttach() { Physics.bodies.Add(this); Physics.SyncTree(transform, true); }
        internal override void OnDetach() { Physics.Forget(Physics.bodies, this); Physics.SyncTree(transform, true); }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal int id, index = -1, mark;
        internal Transform tr;
        internal Rigidbody body;          // attachedRigidbody, looked up again when the shape is remade
        internal long stamp = -1;         // the WorldStamp and shape fields the world shape was made from
        internal Vector3 keyA, keyB;
        internal Vector3 wc, wh;          // world centre and half extents
        internal float wr = -1;           // world radius (spheres only)
        internal int[] cells;             // grid cells it is in (lo xyz, hi xyz)
        internal bool inLarge, moving;    // in the list of big still colliders; has a rigidbody

        /// <summary>The Rigidbody on this object or its nearest parent.</summary>
        public Rigidbody attachedRigidbody => Physics.FindBody(transform);

        internal Vector3 min => wc - wh;
        internal Vector3 max => wc + wh;

        internal abstract void Shape(out Vector3 a, out Vector3 b);
        internal abstract void Place(Vector3 position, Vector3 scale);

        /// <summary>Remakes the world shape when the transform or the shape fields changed; true if it did.</summary>
        internal bool Refresh()
        {
            long s = tr.WorldStamp;
            Shape(out Vector3 a, out Vector3 b);
            if (s == stamp && a == keyA && b == keyB) return false;
            stamp = s;
            keyA = a;
            keyB = b;
            Place(tr.position, tr.lossyScale);
            return true;
        }

        internal bool Usable => enabled && !destroyed && gameObject.activeInHierarchy;

        internal override void OnAttach() { tr = transform; Physics.Add(this); }
        internal override void OnDetach() { Physics.Remove(this); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void Shape(out Vector3 a, out Vector3 b) { a = center; b = size; }

        internal override void Place(Vector3 position, Vector3 scale)
        {
            wc = position + Vector3.Scale(center, scale);
            Vector3 s = Vector3.Scale(size, scale) * 0.5f;
            wh = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
            wr = -1;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override void Shape(out Vector3 a, out Vector3 b) { a = center; b = new Vector3(radius, 0, 0); }

        internal override void Place(Vector3 position, Vector3 scale)
        {
            wc = position + Vector3.Scale(center, scale);
            wr = Math.Abs(radius) * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            wh = new Vector3(wr, wr, wr);
        }
    }

    public class Collision
    {
        /// <summary>The other side's rigidbody object, or its collider's object when it has none.</summary>
        public GameObject gameObject { get; }
        public Collider collider { get; }

        internal Collision(Collider other)
        {
            collider = other;
            gameObject = other.body != null ? other.body.gameObject : other.gameObject;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        /// <summary>The hit collider's rigidbody transform, or its own when it has none.</summary>
        public Transform transform { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        // Grid lines sit at odd half units, so a unit cube at an integer position lies in exactly one cell.
        const float cell = 2, offset = 0.5f, eps = 1e-4f;
        const int largeCells = 512;
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Collider> all = new List<Collider>();
        static readonly List<Collider> pending = new List<Collider>();
        static readonly List<Collider> moving = new List<Collider>();
        static readonly List<Collider> large = new List<Collider>();
        static readonly Dictionary<long, List<Collider>> grid = new Dictionary<long, List<Collider>>();
        static readonly Dictionary<GameObject, List<Collider>> byObject =
            new Dictionary<GameObject, List<Collider>>(ReferenceEqualityComparer.Instance);
        static HashSet<long> touching = new HashSet<long>(), touchingNow = new HashSet<long>();
        static HashSet<Transform> moved = new HashSet<Transform>(ReferenceEqualityComparer.Instance),
            movedNow = new HashSet<Transform>(ReferenceEqualityComparer.Instance);
        static readonly int[] gmin = new int[3], gmax = new int[3];
        static int nextId, mark, sweep;

        internal static void Add(Collider c)
        {
            c.id = ++nextId;
            c.index = all.Count;
            all.Add(c);
            if (!byObject.TryGetValue(c.gameObject, out List<Collider> list)) byObject[c.gameObject] = list = new List<Collider>();
            list.Add(c);
            pending.Add(c);
        }

        internal static void Remove(Collider c)
        {
            if (c.index < 0) return;
            Collider last = all[all.Count - 1];
            all[c.index] = last;
            last.index = c.index;
            all.RemoveAt(all.Count - 1);
            c.index = -1;
            Ungrid(c);
            Forget(moving, c);
            if (byObject.TryGetValue(c.gameObject, out List<Collider> list))
            {
                Forget(list, c);
                if (list.Count == 0) byObject.Remove(c.gameObject);
            }
        }

        /// <summary>Removes by reference (destroyed Objects compare equal to each other through ==).</summary>
        internal static void Forget<T>(List<T> list, T item) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0) list.RemoveAt(i);
        }

        /// <summary>The engine's report (from Transform) that a transform's pose, scale or parent changed.</summary>
        internal static void Moved(Transform t)
        {
            moved.Add(t);
        }

        internal static Rigidbody FindBody(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Rigidbody b = t.gameObject.GetComponent<Rigidbody>();
                if (b != null) return b;
            }
            return null;
        }

        internal static void Clear()
        {
            bodies.Clear();
            all.Clear();
            pending.Clear();
            moving.Clear();
            large.Clear();
            grid.Clear();
            byObject.Clear();
            touching.Clear();
            moved.Clear();
            gmin[0] = gmin[1] = gmin[2] = int.MaxValue;
            gmax[0] = gmax[1] = gmax[2] = int.MinValue;
            gravity = new Vector3(0, -9.81f, 0);
        }

        static Physics() { Clear(); }

        static long Key(int x, int y, int z) => ((long)(x & 0x1FFFFF) << 42) | ((long)(y & 0x1FFFFF) << 21) | (long)(z & 0x1FFFFF);

        static IEnumerable<List<Collider>> Cells(int[] r, bool make)
        {
            for (int x = r[0]; x <= r[3]; x++)
                for (int y = r[1]; y <= r[4]; y++)
                    for (int z = r[2]; z <= r[5]; z++)
                    {
                        long k = Key(x, y, z);
                        if (grid.TryGetValue(k, out List<Collider> list)) yield return list;
                        else if (make) yield return grid[k] = new List<Collider>();
                    }
        }

        static int Cell(float v) => Mathf.FloorToInt((v - offset) / cell);

        /// <summary>The cells a box covers (lo xyz, hi xyz); a box only touching a cell's side stays out of it.</summary>
        static int[] Range(Vector3 min, Vector3 max)
        {
            var r = new int[6];
            for (int i = 0; i < 3; i++)
            {
                r[i] = Cell(min[i] + eps);
                r[i + 3] = Math.Max(r[i], Cell(max[i] - eps));
            }
            return r;
        }

        static void Grid(Collider c)
        {
            int[] r = Range(c.min, c.max);
            if ((long)(r[3] - r[0] + 1) * (r[4] - r[1] + 1) * (r[5] - r[2] + 1) > largeCells)
            {
                large.Add(c);
                c.inLarge = true;
                return;
            }
            c.cells = r;
            for (int i = 0; i < 3; i++)
            {
                gmin[i] = Math.Min(gmin[i], r[i]);
                gmax[i] = Math.Max(gmax[i], r[i + 3]);
            }
            foreach (List<Collider> list in Cells(r, true)) list.Add(c);
        }

        static void Ungrid(Collider c)
        {
            if (c.inLarge) Forget(large, c);
            c.inLarge = false;
            int[] r = c.cells;
            if (r == null) return;
            c.cells = null;
            foreach (List<Collider> list in Cells(r, false)) Forget(list, c);
        }

        /// <summary>Brings a collider's world shape, body and grid place up to date.</summary>
        static void Sync(Collider c)
        {
            if (c.destroyed || c.index < 0 || !c.Refresh()) return;
            c.body = FindBody(c.transform);
            bool moves = c.body != null;
            if (moves != c.moving)
            {
                if (moves) moving.Add(c);
                else Forget(moving, c);
                c.moving = moves;
            }
            Ungrid(c);
            if (!moves) Grid(c);
        }

        /// <summary>Colliders below moved transforms are brought up to date; new ones are always taken in.</summary>
        static void SyncAll(bool full)
        {
            (moved, movedNow) = (movedNow, moved);
            foreach (Transform t in movedNow) SyncTree(t, false);
            movedNow.Clear();
            // At each step a slow sweep catches shape fields changed on still colliders, which move no transform.
            for (int n = full ? Math.Min(all.Count, 256) : 0; n > 0; n--) Sync(all[sweep = (sweep + 1) % all.Count]);
            for (int i = 0; i < pending.Count; i++) Sync(pending[i]);
            pending.Clear();
        }

        /// <summary>Syncs the colliders at and below t; rebind (a rigidbody came or went) remakes them all.</summary>
        internal static void SyncTree(Transform t, bool rebind)
        {
            if (byObject.TryGetValue(t.gameObject, out List<Collider> list))
                foreach (Collider c in list)
                {
                    if (rebind) c.stamp = -1;
                    Sync(c);
                }
            for (int i = 0; i < t.childCount; i++) SyncTree(t.GetChild(i), rebind);
        }

        static void Near(Collider a, List<Collider> found)
        {
            mark++;
            Vector3 pad = new Vector3(contactOffset, contactOffset, contactOffset);
            foreach (List<Collider> list in Cells(Range(a.min - pad, a.max + pad), false))
                foreach (Collider c in list)
                    if (c.mark != mark)
                    {
                        c.mark = mark;
                        found.Add(c);
                    }
            found.AddRange(large);
        }

        internal static void Step(float dt)
        {
            SyncAll(true);
            foreach (Rigidbody b in bodies)
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                if (b.useGravity) b.velocity += gravity * dt;
                if (b.mass > 0) b.velocity += b.force / b.mass * dt;
                b.force = Vector3.zero;
                if (b.velocity.sqrMagnitude > 0) b.transform.position += b.velocity * dt;
            }

            var live = new List<Collider>();
            foreach (Collider c in moving)
                if (c.Usable)
                {
                    c.Refresh();
                    live.Add(c);
                }
            var events = new List<(string, Collider, Collider)>();
            touchingNow.Clear();
            // Moving pairs: sorted along x, each meets only those that start before it ends.
            live.Sort((p, q) => p.min.x.CompareTo(q.min.x));
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count && live[j].min.x <= live[i].max.x + contactOffset; j++)
                    if (!ReferenceEquals(live[i].body, live[j].body)) Contact(live[i], live[j], events);

            var near = new List<Collider>();
            var hits = new List<Collider>();
            foreach (Collider a in live)
            {
                near.Clear();
                hits.Clear();
                Near(a, near);
                foreach (Collider s in near)
                    if (s.Usable && Overlap(a, s, out _, out _)) hits.Add(s);
                // Nearest first, so the body stands on the cell under it before its neighbours are looked at.
                hits.Sort((p, q) => (p.wc - a.wc).sqrMagnitude.CompareTo((q.wc - a.wc).sqrMagnitude));
                foreach (Collider s in hits) Contact(a, s, events);
            }
            (touching, touchingNow) = (touchingNow, touching);

            // Messages go out once every push is done; a handler may destroy, deactivate or add colliders.
            foreach ((string message, Collider a, Collider b) in events)
            {
                Deliver(message, a, b);
                Deliver(message, b, a);
            }
        }

        /// <summary>Notes the pair's message; a solid pair pushes the moving side(s) apart and takes away
        /// velocity toward the other.</summary>
        static void Contact(Collider a, Collider b, List<(string, Collider, Collider)> events)
        {
            if (!Overlap(a, b, out Vector3 n, out float depth)) return;
            depth = Math.Max(depth, 0);
            long key = a.id < b.id ? ((long)a.id << 32) | (uint)b.id : ((long)b.id << 32) | (uint)a.id;
            touchingNow.Add(key);
            bool first = !touching.Contains(key);
            if (a.isTrigger || b.isTrigger)
            {
                if (first) events.Add(("OnTriggerEnter", a, b));
                return;
            }
            events.Add((first ? "OnCollisionEnter" : "OnCollisionStay", a, b));
            Rigidbody ra = a.moving ? a.body : null, rb = b.moving ? b.body : null;
            float share = ra != null && rb != null ? 0.5f : 1;
            if (ra != null)
            {
                ra.transform.position += n * (depth * share);
                float v = Vector3.Dot(ra.velocity, n);
                if (v < 0) ra.velocity -= n * v;
            }
            if (rb != null)
            {
                rb.transform.position -= n * (depth * share);
                float v = Vector3.Dot(rb.velocity, n);
                if (v > 0) rb.velocity -= n * v;
            }
            a.Refresh();
            b.Refresh();
        }

        /// <summary>To the collider's object and its body's; Send skips destroyed and inactive objects.</summary>
        static void Deliver(string message, Collider self, Collider other)
        {
            if (!self.enabled || !other.enabled) return;
            object arg = message == "OnTriggerEnter" ? (object)other : new Collision(other);
            self.gameObject.Send(message, arg);
            Rigidbody b = self.body;
            if (b != null && !ReferenceEquals(b.gameObject, self.gameObject)) b.gameObject.Send(message, arg);
        }

        /// <summary>Colliders this close count as touching, as in Unity, so bodies at rest against each other keep
        /// their contact; only a real overlap pushes.</summary>
        const float contactOffset = 0.01f;

        /// <summary>True when a and b touch; n points from b toward a, depth is how far to move a along it.</summary>
        static bool Overlap(Collider a, Collider b, out Vector3 n, out float depth)
        {
            n = Vector3.up;
            depth = 0;
            Vector3 d = a.wc - b.wc;
            for (int i = 0; i < 3; i++)
                if (Math.Abs(d[i]) >= a.wh[i] + b.wh[i] + contactOffset) return false;
            if (a.wr >= 0 && b.wr >= 0)
            {
                float m = d.magnitude;
                depth = a.wr + b.wr - m;
                if (m > 1e-6f) n = d / m;
                return depth > -contactOffset;
            }
            if (a.wr >= 0 || b.wr >= 0)
            {
                Collider s = a.wr >= 0 ? a : b, box = a.wr >= 0 ? b : a;
                Vector3 p = Vector3.Min(Vector3.Max(s.wc, box.min), box.max), e = s.wc - p;
                float m = e.magnitude;
                if (m > 1e-6f)
                {
                    n = ReferenceEquals(s, a) ? e / m : -e / m;
                    depth = s.wr - m;
                    return depth > -contactOffset;
                }
            }
            // Boxes (and a sphere whose centre is inside a box): the axis of least overlap.
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float o = a.wh[i] + b.wh[i] - Math.Abs(d[i]);
                if (o >= best) continue;
                best = o;
                n = Vector3.zero;
                n[i] = d[i] >= 0 ? 1 : -1;
            }
            depth = best;
            return depth > -contactOffset;
        }

        /// <summary>Distance along the ray to the collider; none when the ray starts inside it.</summary>
        static bool Intersect(Collider c, Vector3 o, Vector3 d, out float t)
        {
            t = 0;
            if (c.wr >= 0)
            {
                Vector3 m = o - c.wc;
                float b = Vector3.Dot(m, d), q = m.sqrMagnitude - c.wr * c.wr;
                if (q <= 0) return false;
                float disc = b * b - q;
                if (disc < 0) return false;
                t = -b - (float)Math.Sqrt(disc);
                return t >= 0;
            }
            Vector3 e = o - c.wc;
            if (Math.Abs(e.x) <= c.wh.x && Math.Abs(e.y) <= c.wh.y && Math.Abs(e.z) <= c.wh.z) return false;
            return Slab(o, d, c.min, c.max, out t, out _) && t >= 0;
        }

        static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t0, out float t1)
        {
            t0 = float.NegativeInfinity;
            t1 = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (d[i] == 0)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float a = (min[i] - o[i]) / d[i], b = (max[i] - o[i]) / d[i];
                if (a > b) (a, b) = (b, a);
                t0 = Math.Max(t0, a);
                t1 = Math.Min(t1, b);
                if (t0 > t1) return false;
            }
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(ray, maxDistance, layerMask, null, out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            Cast(ray, maxDistance, layerMask, hits, out _);
            return hits.ToArray();
        }

        /// <summary>True when any collider lies between the two points.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            float length = Vector3.Distance(start, end);
            return length > 0 && Cast(new Ray(start, end - start), length, layerMask, null, out _);
        }

        static Vector3 Corner(int[] g, int add) => new Vector3(g[0] + add, g[1] + add, g[2] + add) * cell + Vector3.one * offset;

        /// <summary>The nearest hit, or every hit into list when one is given.</summary>
        static bool Cast(Ray ray, float maxDistance, int mask, List<RaycastHit> list, out RaycastHit nearest)
        {
            SyncAll(false);
            Vector3 o = ray.origin, d = ray.direction;
            RaycastHit best = default;
            bool found = false;
            mark++;
            void Test(Collider c)
            {
                if (c.mark == mark) return;
                c.mark = mark;
                if (c.isTrigger || (mask & (1 << c.gameObject.layer)) == 0 || !c.Usable) return;
                if (c.moving) c.Refresh();
                if (!Intersect(c, o, d, out float t) || t > maxDistance || (found && list == null && t >= best.distance)) return;
                var h = new RaycastHit { point = o + d * t, distance = t, collider = c, transform = c.body != null ? c.body.transform : c.transform };
                if (list != null) list.Add(h);
                best = h;
                found = true;
            }
            foreach (Collider c in moving) Test(c);
            foreach (Collider c in large) Test(c);

            // Walks the grid cells the ray crosses (3D DDA), from where it enters the grid to maxDistance.
            if (d != Vector3.zero && gmin[0] <= gmax[0] &&
                Slab(o, d, Corner(gmin, 0), Corner(gmax, 1), out float t0, out float t1))
            {
                t0 = Math.Max(t0, 0);
                t1 = Math.Min(t1, maxDistance);
                Vector3 p = o + d * t0;
                int[] idx = new int[3], step = new int[3];
                float[] tMax = new float[3], tDelta = new float[3];
                int sides = 0;  // axes along which the ray runs exactly on a grid line: both sides are looked at
                for (int i = 0; i < 3; i++)
                {
                    if (d[i] == 0 && (o[i] - offset) / cell == Cell(o[i])) sides |= 1 << i;
                    idx[i] = Mathf.Clamp(Cell(p[i]), gmin[i], gmax[i]);
                    step[i] = Math.Sign(d[i]);
                    tMax[i] = d[i] == 0 ? float.PositiveInfinity : ((idx[i] + (d[i] > 0 ? 1 : 0)) * cell + offset - o[i]) / d[i];
                    tDelta[i] = d[i] == 0 ? float.PositiveInfinity : cell / Math.Abs(d[i]);
                }
                while (t0 <= t1)
                {
                    for (int m = 0; m < 8; m++)
                        if ((m & ~sides) == 0 && grid.TryGetValue(Key(idx[0] - (m & 1), idx[1] - (m >> 1 & 1), idx[2] - (m >> 2 & 1)), out List<Collider> cellList))
                            foreach (Collider c in cellList) Test(c);
                    int a = tMax[0] < tMax[1] ? (tMax[0] < tMax[2] ? 0 : 2) : (tMax[1] < tMax[2] ? 1 : 2);
                    if (tMax[a] > t1 || (found && list == null && best.distance <= tMax[a])) break;
                    idx[a] += step[a];
                    if (idx[a] < gmin[a] || idx[a] > gmax[a]) break;
                    tMax[a] += tDelta[a];
                }
            }
            nearest = best;
            return found;
        }
    }
}
