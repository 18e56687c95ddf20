// Stand-in for the Unity engine (not the engine): Physics2D settings, queries and the fixed step
// (moves bodies, pushes dynamic bodies out of solid colliders, sends collision and trigger messages).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;

        const float Eps = 1e-5f;
        const float Skin = 0.01f; // shapes this close count as touching (Unity's default contact offset)
        static readonly bool[,] s_Ignore = new bool[32, 32];
        static List<Pair> s_Pairs = new List<Pair>();
        static Dictionary<PairKey, Pair> s_Index = new Dictionary<PairKey, Pair>();

        // An axis-aligned box (centre c, half size h) or a circle (centre c, radius r) in world space.
        internal sealed class Shape
        {
            public Collider2D col;
            public Rigidbody2D body;
            public bool circle;
            public Vector2 c, h;
            public float r;
            public int index;
            public float HalfX => circle ? r : h.x;
            public float HalfY => circle ? r : h.y;
            public Area Box(float margin) => new Area(c.x - HalfX - margin, c.y - HalfY - margin, c.x + HalfX + margin, c.y + HalfY + margin);
            public bool Near(Shape o, float gap) => Mathf.Abs(c.x - o.c.x) <= HalfX + o.HalfX + gap && Mathf.Abs(c.y - o.c.y) <= HalfY + o.HalfY + gap;

            public bool Contains(Vector2 p) => circle ? (p - c).sqrMagnitude <= r * r + Eps
                : Mathf.Abs(p.x - c.x) <= h.x + Eps && Mathf.Abs(p.y - c.y) <= h.y + Eps;

            public Vector2 Closest(Vector2 p)
            {
                if (!circle) return new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
                Vector2 d = p - c;
                float m = d.magnitude;
                return m <= r ? p : c + d * (r / m);
            }
        }

        // A world rectangle that limits which parts of a collider a query or step needs.
        internal readonly struct Area
        {
            public readonly float minX, minY, maxX, maxY;
            public Area(float minX, float minY, float maxX, float maxY) { this.minX = minX; this.minY = minY; this.maxX = maxX; this.maxY = maxY; }
            public static readonly Area All = new Area(float.NegativeInfinity, float.NegativeInfinity, float.PositiveInfinity, float.PositiveInfinity);
            public bool IsAll => float.IsInfinity(minX) && float.IsInfinity(maxX) && float.IsInfinity(minY) && float.IsInfinity(maxY);
            public static Area Around(Vector2 a, Vector2 b, float margin) => new Area(Mathf.Min(a.x, b.x) - margin, Mathf.Min(a.y, b.y) - margin, Mathf.Max(a.x, b.x) + margin, Mathf.Max(a.y, b.y) + margin);
            public Area Union(Area o) => new Area(Mathf.Min(minX, o.minX), Mathf.Min(minY, o.minY), Mathf.Max(maxX, o.maxX), Mathf.Max(maxY, o.maxY));
            public bool Touches(Shape s) => s.c.x + s.HalfX >= minX && s.c.x - s.HalfX <= maxX && s.c.y + s.HalfY >= minY && s.c.y - s.HalfY <= maxY;
        }

        sealed class Pair
        {
            public Collider2D a, b;
            public Rigidbody2D ra, rb;
            public bool trigger, entered;
            public readonly List<ContactPoint2D> contacts = new List<ContactPoint2D>(); // normals point toward a
        }

        readonly struct PairKey : IEquatable<PairKey>
        {
            readonly object a, b;
            public PairKey(object a, object b) { this.a = a; this.b = b; }
            public bool Equals(PairKey o) => (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            public override bool Equals(object o) => o is PairKey k && Equals(k);
            public override int GetHashCode() => RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { s_Ignore[layer1, layer2] = ignore; s_Ignore[layer2, layer1] = ignore; }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_Ignore[layer1, layer2];

        // Host part: back to the project defaults (Engine.Reset calls it).
        internal static void ResetState()
        {
            Array.Clear(s_Ignore);
            s_Pairs = new List<Pair>();
            s_Index = new Dictionary<PairKey, Pair>();
            gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = true;
            queriesStartInColliders = true;
        }

        internal static bool Usable(Collider2D c)
        {
            if (c == null || !c.isActiveAndEnabled) return false;
            Rigidbody2D rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        static IEnumerable<Collider2D> Candidates(int mask, bool triggers)
        {
            foreach (var c in Engine.Live<Collider2D>())
                if ((triggers || !c.isTrigger) && (mask & (1 << c.gameObject.layer)) != 0 && Usable(c)) yield return c;
        }

        // ---- Queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = Cast(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : default;
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => Raycast(start, end - start, (end - start).magnitude, layerMask);

        // One hit per collider (its nearest), nearest first.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int mask)
        {
            var hits = new List<RaycastHit2D>();
            float len = direction.magnitude;
            if (len < 1e-9f) return hits;
            Vector2 d = direction / len;
            Area area = Area.Around(origin, origin + d * Mathf.Min(Mathf.Max(distance, 0f), 1e5f), Eps);
            foreach (var c in Candidates(mask, queriesHitTriggers))
            {
                bool got = false;
                RaycastHit2D best = default;
                foreach (var s in c.Shapes(area))
                {
                    if (!RayShape(s, origin, d, distance, out float t, out Vector2 n) || (got && t >= best.distance)) continue;
                    got = true;
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n, fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance };
                }
                if (got) hits.Add(best);
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // A ray that starts inside a shape hits it at its origin (normal against the ray) when queriesStartInColliders.
        static bool RayShape(Shape s, Vector2 o, Vector2 d, float max, out float t, out Vector2 n)
        {
            t = 0f;
            n = -d;
            if (s.Contains(o)) return queriesStartInColliders;
            if (s.circle)
            {
                Vector2 m = o - s.c;
                float b = Vector2.Dot(m, d), disc = b * b - (m.sqrMagnitude - s.r * s.r);
                if (disc < 0f) return false;
                t = -b - Mathf.Sqrt(disc);
                if (t < 0f || t > max) return false;
                n = (o + d * t - s.c).normalized;
                return true;
            }
            float tmin = 0f, tmax = max;
            n = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oo = axis == 0 ? o.x : o.y, dd = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? s.c.x - s.h.x : s.c.y - s.h.y, hi = axis == 0 ? s.c.x + s.h.x : s.c.y + s.h.y;
                if (Mathf.Abs(dd) < 1e-9f) { if (oo < lo || oo > hi) return false; continue; }
                float t1 = (lo - oo) / dd, t2 = (hi - oo) / dd, side = -1f;
                if (t1 > t2) { float k = t1; t1 = t2; t2 = k; side = 1f; }
                if (t1 > tmin) { tmin = t1; n = axis == 0 ? new Vector2(side, 0f) : new Vector2(0f, side); }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            t = tmin;
            return n != Vector2.zero;
        }

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            var l = Overlap(BoxArea(point, size), BoxTest(point, size, angle), layerMask, queriesHitTriggers, 1);
            return l.Count > 0 ? l[0] : null;
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => Overlap(BoxArea(point, size), BoxTest(point, size, angle), layerMask, queriesHitTriggers, int.MaxValue).ToArray();

        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
        {
            var l = Overlap(BoxArea(point, size), BoxTest(point, size, angle), AllLayers, true, results.Length, contactFilter.Accepts);
            l.CopyTo(results);
            return l.Count;
        }

        static Area BoxArea(Vector2 p, Vector2 size) => Area.Around(p, p, 0.5f * (Mathf.Abs(size.x) + Mathf.Abs(size.y)) + Eps);

        static List<Collider2D> Overlap(Area area, Func<Shape, bool> test, int mask, bool triggers, int max, Func<Collider2D, bool> accept = null)
        {
            var found = new List<Collider2D>();
            foreach (var c in Candidates(mask, triggers))
            {
                if (found.Count >= max) break;
                if (accept != null && !accept(c)) continue;
                foreach (var s in c.Shapes(area))
                    if (test(s)) { found.Add(c); break; }
            }
            return found;
        }

        // A box turned by angle degrees against axis-aligned boxes (separating axes) and circles.
        static Func<Shape, bool> BoxTest(Vector2 p, Vector2 size, float angle)
        {
            float a = angle * Mathf.Deg2Rad;
            Vector2 u = new Vector2(Mathf.Cos(a), Mathf.Sin(a)), v = new Vector2(-u.y, u.x);
            float hx = Mathf.Abs(size.x) * 0.5f, hy = Mathf.Abs(size.y) * 0.5f;
            Vector2[] axes = { Vector2.right, Vector2.up, u, v };
            return s =>
            {
                Vector2 d = s.c - p;
                if (s.circle)
                {
                    Vector2 q = p + u * Mathf.Clamp(Vector2.Dot(d, u), -hx, hx) + v * Mathf.Clamp(Vector2.Dot(d, v), -hy, hy);
                    return (s.c - q).sqrMagnitude <= s.r * s.r + Eps;
                }
                foreach (var ax in axes)
                {
                    float rs = Mathf.Abs(ax.x) * s.h.x + Mathf.Abs(ax.y) * s.h.y;
                    float rq = Mathf.Abs(Vector2.Dot(ax, u)) * hx + Mathf.Abs(Vector2.Dot(ax, v)) * hy;
                    if (Mathf.Abs(Vector2.Dot(d, ax)) > rs + rq + Eps) return false;
                }
                return true;
            };
        }

        // ---- Fixed step ----

        public static bool Simulate(float step)
        {
            if (step <= 0f) return false;
            var bodies = new List<Rigidbody2D>();
            foreach (var rb in Engine.Live<Rigidbody2D>()) if (rb.simulated && rb.bodyType == RigidbodyType2D.Kinematic) bodies.Add(rb);
            foreach (var rb in Engine.Live<Rigidbody2D>()) if (rb.simulated && rb.bodyType == RigidbodyType2D.Dynamic) bodies.Add(rb);

            // Velocities (gravity, forces, damping, constraints) and rotations.
            foreach (var rb in bodies)
            {
                bool dyn = rb.bodyType == RigidbodyType2D.Dynamic;
                Vector2 v = rb.linearVelocity;
                float w = rb.angularVelocity;
                if (dyn)
                {
                    v += (gravity * rb.gravityScale + rb.m_Force / rb.Mass) * step;
                    if (rb.m_Torque != 0f) w += rb.m_Torque / rb.Inertia() * Mathf.Rad2Deg * step;
                    v *= 1f / (1f + step * Mathf.Max(0f, rb.linearDamping));
                    w *= 1f / (1f + step * Mathf.Max(0f, rb.angularDamping));
                    if ((rb.constraints & RigidbodyConstraints2D.FreezeRotation) != 0) w = 0f;
                }
                rb.linearVelocity = v = Constrain(rb, v);
                rb.angularVelocity = w;
                rb.m_PreVelocity = v;
                rb.m_Force = Vector2.zero;
                rb.m_Torque = 0f;
                rb.m_Step = v * step;
                if (w != 0f) rb.rotation = rb.rotation + w * step;
            }

            var shapes = new List<Shape>();
            foreach (var c in Engine.Live<Collider2D>()) if (Usable(c)) c.AddShapes(shapes, c.attachedRigidbody, Area.All);
            for (int i = 0; i < shapes.Count; i++) shapes[i].index = i;
            foreach (var rb in bodies) (rb.m_Shapes ??= new List<Shape>()).Clear();
            foreach (var s in shapes) if (Mover(s.body)) (s.body.m_Shapes ??= new List<Shape>()).Add(s);

            // Moves: kinematic bodies go where they are sent; dynamic ones in short sub-steps, pushed out of solids.
            var near = new List<Shape>();
            foreach (var rb in bodies)
            {
                if (rb.bodyType == RigidbodyType2D.Kinematic) { Shift(rb, rb.m_Step); continue; }
                float lim = 0.25f;
                bool solid = false;
                foreach (var s in rb.m_Shapes) if (!s.col.isTrigger) { solid = true; lim = Mathf.Min(lim, Mathf.Min(s.HalfX, s.HalfY)); }
                if (!solid) { Shift(rb, rb.m_Step); continue; }
                lim = Mathf.Max(lim, 0.05f);
                // The solids this body may meet on its way: those by its path, and every moving body.
                Area path = Area.All;
                bool first = true;
                foreach (var s in rb.m_Shapes)
                {
                    Area a = s.Box(0.5f).Union(new Area(s.c.x + rb.m_Step.x - s.HalfX - 0.5f, s.c.y + rb.m_Step.y - s.HalfY - 0.5f, s.c.x + rb.m_Step.x + s.HalfX + 0.5f, s.c.y + rb.m_Step.y + s.HalfY + 0.5f));
                    path = first ? a : path.Union(a);
                    first = false;
                }
                near.Clear();
                foreach (var s in shapes) if (!s.col.isTrigger && !ReferenceEquals(s.body, rb) && (Mover(s.body) || path.Touches(s))) near.Add(s);
                int n = Mathf.Clamp(Mathf.CeilToInt(rb.m_Step.magnitude / lim), 1, 64);
                Vector2 part = rb.m_Step / n;
                for (int i = 0; i < n; i++)
                {
                    Shift(rb, part);
                    Resolve(rb, near, ref part);
                }
            }

            // Contacts: every pair of colliders within Skin where one side has a moving body.
            var pairs = new List<Pair>();
            var index = new Dictionary<PairKey, Pair>();
            foreach (Shape sa in shapes)
            {
                if (!Mover(sa.body)) continue;
                near.Clear();
                foreach (var s in shapes) if (sa.Near(s, 0.5f)) near.Add(s);
                foreach (Shape sb in near)
                {
                    if (!sa.Near(sb, Skin) || ReferenceEquals(sa.body, sb.body) || (sb.index < sa.index && Mover(sb.body)) || Ignored(sa, sb)) continue;
                    bool trigger = sa.col.isTrigger || sb.col.isTrigger;
                    if (!trigger && !Dynamic(sa.body) && !Dynamic(sb.body)) continue;
                    float sep = Contact(sa, sb, near, out Vector2 normal, out Vector2 point);
                    if (sep > Skin) continue;
                    var key = new PairKey(sa.col, sb.col);
                    if (!index.TryGetValue(key, out Pair pair))
                    {
                        pair = new Pair { a = sa.col, b = sb.col, ra = sa.body, rb = sb.body, trigger = trigger };
                        index.Add(key, pair);
                        pairs.Add(pair);
                    }
                    if (!trigger) pair.contacts.Add(new ContactPoint2D { point = point, normal = ReferenceEquals(pair.a, sa.col) ? normal : -normal, separation = sep });
                }
            }

            // Messages: Exit for pairs that ended (also when a side was disabled, destroyed or deactivated), then Enter / Stay.
            var oldPairs = s_Pairs;
            var oldIndex = s_Index;
            s_Pairs = pairs;
            s_Index = index;
            foreach (var p in pairs) p.entered = oldIndex.ContainsKey(new PairKey(p.a, p.b));
            foreach (var p in oldPairs)
                if (!index.ContainsKey(new PairKey(p.a, p.b))) { p.contacts.Clear(); Send(p, "Exit", null); }
            foreach (var p in pairs.ToArray())
            {
                if (!s_Index.ContainsKey(new PairKey(p.a, p.b))) continue; // ended by a callback that disabled a collider
                string phase = p.entered ? "Stay" : "Enter";
                p.entered = true;
                Send(p, phase, null);
            }
            return true;
        }

        // A collider stopped being enabled and active (disabled, deactivated or destroyed): its pairs end at once.
        internal static void Removed(Collider2D c)
        {
            var ended = s_Pairs.FindAll(p => ReferenceEquals(p.a, c) || ReferenceEquals(p.b, c));
            if (ended.Count == 0) return;
            s_Pairs.RemoveAll(p => ReferenceEquals(p.a, c) || ReferenceEquals(p.b, c));
            foreach (var p in ended)
            {
                s_Index.Remove(new PairKey(p.a, p.b));
                if (p.entered) { p.contacts.Clear(); Send(p, "Exit", c); }
            }
        }

        static bool Mover(Rigidbody2D rb) => rb != null && rb.simulated && rb.bodyType != RigidbodyType2D.Static;
        static bool Dynamic(Rigidbody2D rb) => rb != null && rb.simulated && rb.bodyType == RigidbodyType2D.Dynamic;
        static bool Ignored(Shape a, Shape b) => s_Ignore[a.col.gameObject.layer, b.col.gameObject.layer];

        static Vector2 Constrain(Rigidbody2D rb, Vector2 v)
        {
            if (rb.bodyType != RigidbodyType2D.Dynamic) return v;
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
            if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
            return v;
        }

        static void Shift(Rigidbody2D rb, Vector2 d)
        {
            if (d.x == 0f && d.y == 0f) return;
            rb.transform.position += new Vector3(d.x, d.y, 0f);
            foreach (var s in rb.m_Shapes) s.c += d;
        }

        // Takes away the part of v that goes against n.
        static Vector2 Block(Vector2 v, Vector2 n)
        {
            float d = Vector2.Dot(v, n);
            return d < 0f ? v - n * d : v;
        }

        // Pushes a dynamic body out of every solid shape it overlaps (another dynamic body takes its mass share).
        static void Resolve(Rigidbody2D a, List<Shape> near, ref Vector2 part)
        {
            for (int iter = 0; iter < 4; iter++)
            {
                bool moved = false;
                foreach (var sa in a.m_Shapes)
                {
                    if (sa.col.isTrigger) continue;
                    foreach (var sb in near)
                    {
                        if (!sa.Near(sb, 0f) || Ignored(sa, sb)) continue;
                        float sep = Contact(sa, sb, near, out Vector2 n, out _);
                        if (sep >= -Eps) continue;
                        Vector2 push = Constrain(a, n * -sep);
                        if (push.sqrMagnitude < Eps * Eps) continue;
                        Rigidbody2D b = sb.body;
                        bool other = Dynamic(b) && b.m_Shapes != null;
                        float share = other ? b.Mass / (a.Mass + b.Mass) : 1f;
                        Shift(a, push * share);
                        if (other) Shift(b, Constrain(b, -push * (1f - share)));
                        n = push.normalized;
                        a.linearVelocity = Block(a.linearVelocity, n);
                        part = Block(part, n);
                        if (other) b.linearVelocity = Block(b.linearVelocity, -n);
                        moved = true;
                    }
                }
                if (!moved) break;
            }
        }

        static float Sign(float v) => v >= 0f ? 1f : -1f;

        // Gap between a and b (negative when they overlap), the normal pointing from b toward a, and a contact point.
        static float Contact(Shape a, Shape b, List<Shape> all, out Vector2 n, out Vector2 p)
        {
            if (a.circle && b.circle)
            {
                Vector2 d = a.c - b.c;
                float m = d.magnitude;
                n = m > 1e-6f ? d / m : Vector2.up;
                p = b.c + n * b.r;
                return m - a.r - b.r;
            }
            if (b.circle)
            {
                float s = Contact(b, a, all, out n, out p);
                n = -n;
                return s;
            }
            if (a.circle)
            {
                Vector2 q = b.Closest(a.c), dq = a.c - q;
                float dm = dq.magnitude;
                if (dm > 1e-6f) { n = dq / dm; p = q; return dm - a.r; }
                float px = b.h.x - Mathf.Abs(a.c.x - b.c.x), py = b.h.y - Mathf.Abs(a.c.y - b.c.y);
                if (px < py) { n = new Vector2(Sign(a.c.x - b.c.x), 0f); p = new Vector2(b.c.x + n.x * b.h.x, a.c.y); return -(px + a.r); }
                n = new Vector2(0f, Sign(a.c.y - b.c.y));
                p = new Vector2(a.c.x, b.c.y + n.y * b.h.y);
                return -(py + a.r);
            }
            float dx = a.c.x - b.c.x, dy = a.c.y - b.c.y, sx = Sign(dx), sy = Sign(dy);
            float ox = a.h.x + b.h.x - Mathf.Abs(dx), oy = a.h.y + b.h.y - Mathf.Abs(dy);
            n = p = Vector2.zero;
            if (ox < -Skin || oy < -Skin) return Mathf.Max(-ox, -oy);
            float midX = (Mathf.Max(a.c.x - a.h.x, b.c.x - b.h.x) + Mathf.Min(a.c.x + a.h.x, b.c.x + b.h.x)) * 0.5f;
            float midY = (Mathf.Max(a.c.y - a.h.y, b.c.y - b.h.y) + Mathf.Min(a.c.y + a.h.y, b.c.y + b.h.y)) * 0.5f;
            if (ox < 0f && oy < 0f)
            {
                Vector2 g = new Vector2(-ox * sx, -oy * sy);
                float m = g.magnitude;
                n = g / m;
                p = new Vector2(b.c.x + sx * b.h.x, b.c.y + sy * b.h.y);
                return m;
            }
            bool useX, seams = !a.col.isTrigger && !b.col.isTrigger;
            if (ox < 0f) { useX = true; if (seams && Covered(b, all, true, sx, midY)) return -ox + Skin; }
            else if (oy < 0f) { useX = false; if (seams && Covered(b, all, false, sy, midX)) return -oy + Skin; }
            else
            {
                // Least overlap, unless that face of b is a seam.
                useX = ox < oy;
                if (seams && Covered(b, all, useX, useX ? sx : sy, useX ? midY : midX) && !Covered(b, all, !useX, useX ? sy : sx, useX ? midX : midY)) useX = !useX;
            }
            if (useX) { n = new Vector2(sx, 0f); p = new Vector2(b.c.x + sx * b.h.x, midY); return -ox; }
            n = new Vector2(0f, sy);
            p = new Vector2(midX, b.c.y + sy * b.h.y);
            return -oy;
        }

        // Whether b's face on that side is backed by a neighbour of the same body (or of the static world) at that point:
        // the seam between two tiles or two ground boxes, which nothing can touch or be pushed through.
        static bool Covered(Shape b, List<Shape> all, bool xAxis, float side, float along)
        {
            Vector2 q = xAxis ? new Vector2(b.c.x + side * (b.h.x + 0.02f), along) : new Vector2(along, b.c.y + side * (b.h.y + 0.02f));
            foreach (var t in all)
                if (t != b && !t.col.isTrigger && ReferenceEquals(t.body, b.body) && t.Contains(q)) return true;
            return false;
        }

        // Messages go to the collider's object and, when the body sits on another object, to the body's object too.
        // A collider being removed hears its own Exit only when it was just disabled (its object still active).
        static void Send(Pair p, string phase, Collider2D removed)
        {
            string method = (p.trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            if (!ReferenceEquals(p.a, removed) || (!p.a.enabled && p.a.gameObject.activeInHierarchy))
                Deliver(p.a, p.ra, method, p.trigger ? p.b : Make(p, true));
            if (!ReferenceEquals(p.b, removed) || (!p.b.enabled && p.b.gameObject.activeInHierarchy))
                Deliver(p.b, p.rb, method, p.trigger ? p.a : Make(p, false));
        }

        static void Deliver(Collider2D self, Rigidbody2D rb, string method, object arg)
        {
            GameObject go = self.gameObject;
            if (go != null && go.activeInHierarchy) go.SendEngineMessage(method, arg);
            if (rb != null && !ReferenceEquals(rb.gameObject, go) && rb.gameObject.activeInHierarchy) rb.gameObject.SendEngineMessage(method, arg);
        }

        static Vector2 Velocity(Rigidbody2D rb) => Mover(rb) ? rb.m_PreVelocity : Vector2.zero;

        static Collision2D Make(Pair p, bool forA)
        {
            Collider2D self = forA ? p.a : p.b, other = forA ? p.b : p.a;
            Rigidbody2D selfBody = forA ? p.ra : p.rb, otherBody = forA ? p.rb : p.ra;
            Vector2 rel = Velocity(otherBody) - Velocity(selfBody);
            var list = new ContactPoint2D[p.contacts.Count];
            for (int i = 0; i < list.Length; i++)
            {
                ContactPoint2D k = p.contacts[i];
                list[i] = new ContactPoint2D { point = k.point, normal = forA ? k.normal : -k.normal, separation = k.separation, relativeVelocity = rel, collider = other, otherCollider = self };
            }
            return new Collision2D { collider = other, rigidbody = otherBody, m_Contacts = list };
        }
    }
}
