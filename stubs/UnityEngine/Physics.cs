// Stand-in for Unity's physics: sphere, vertical capsule and box colliders, rigidbodies, trigger and collision
// messages from simple overlap, OverlapSphere and Raycast on the same shapes. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// This stub has only three force modes, while Unity's ForceMode also has VelocityChange.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // the shape as a vertical segment [a, b] with a radius, or a box
        internal virtual void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.position; r = 0; }

        internal bool Live { get { return enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Only the centre goes through the transform here and the radius ignores scale, while
        /// Unity scales a sphere collider's radius by the largest axis of the transform's
        /// lossyScale.
        /// </summary>
        internal override void Shape(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = radius; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;

        internal override void Shape(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 c = transform.TransformPoint(center);
            // The capsule here always runs along world Y and ignores rotation and scale, while in
            // Unity its direction picks the axis and the transform rotates and scales it. For
            // example, height 2 and radius 0.5 give a segment from 0.5 below the centre to 0.5
            // above it.
            float h = Math.Max(0, height / 2 - radius);
            a = c - Vector3.up * h;
            b = c + Vector3.up * h;
            r = radius;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// These bounds are axis-aligned and the size is not scaled, while Unity's box collider
        /// follows the transform's rotation and lossyScale.
        /// </summary>
        internal Vector3 Min { get { return transform.TransformPoint(center) - size / 2; } }
        internal Vector3 Max { get { return transform.TransformPoint(center) + size / 2; } }

        internal Vector3 Closest(Vector3 p)
        {
            Vector3 min = Min, max = Max;
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }
    }

    public class Rigidbody : Component
    {
        Vector3 force;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public bool freezeRotation { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 f) { AddForce(f, ForceMode.Force); }

        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (mode == ForceMode.Force)
            {
                force += f / mass;
            }
            else if (mode == ForceMode.Acceleration)
            {
                force += f;
            }
            else if (mode == ForceMode.Impulse)
            {
                velocity += f / mass;
            }
        }

        /// <summary>
        /// Torque here changes angularVelocity at once, divided by mass, and Integrate never turns
        /// angularVelocity into rotation. Unity applies torque over the step through the inertia
        /// tensor.
        /// </summary>
        public void AddTorque(Vector3 torque) { angularVelocity += torque / mass; }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 d = transform.position - explosionPosition;
            float k = explosionRadius > 0 ? Mathf.Clamp01(1 - d.magnitude / explosionRadius) : 1;
            AddForce(d.normalized * explosionForce * k);
        }

        /// <summary>
        /// These set the transform at once, while Unity's MovePosition and MoveRotation take effect
        /// in the next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion q) { transform.rotation = q; }

        // moves the body; true when it falls onto the ground in this step
        internal bool Integrate(float dt)
        {
            if (isKinematic)
            {
                force = Vector3.zero;
                return false;
            }
            Vector3 v = velocity + force * dt;
            force = Vector3.zero;
            if (useGravity)
            {
                v += Physics.gravity * dt;
            }
            v = v * (1f / (1f + drag * dt));
            Vector3 p = transform.position + v * dt;
            // Bodies here land only on the tops of layer-8 boxes under their transform position,
            // and Separate pushes other solid pairs apart only sideways. In Unity, a body collides
            // with every solid collider in any direction.
            float floor = Physics.GroundHeight(this);
            bool landed = p.y < floor && transform.position.y > floor + 1e-4f;
            if (p.y < floor)
            {
                p.y = floor;
                v.y = Math.Max(0, v.y);
                if (useGravity)
                {
                    // Ground friction here is a fixed factor of 0.9 per step on x and z, with no
                    // physic materials as in Unity.
                    v = new Vector3(v.x * 0.9f, v.y, v.z * 0.9f);
                }
            }
            velocity = v;
            transform.position = p;
            return landed;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly int ground = 8;

        internal static void Reset() { touching.Clear(); }

        static List<Collider> All(IEnumerable<GameObject> live)
        {
            return live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Live).ToList();
        }

        static List<Collider> All() { return All(Engine.Live()); }

        // the height a body rests on: the top of the ground under it, less its collider's lowest point
        internal static float GroundHeight(Rigidbody body)
        {
            Collider c = body.GetComponent<Collider>();
            if (c == null || !c.Live || c.isTrigger)
            {
                return float.NegativeInfinity;
            }
            Vector3 a, b;
            float r;
            c.Shape(out a, out b, out r);
            float bottom = (c is BoxCollider ? ((BoxCollider)c).Min.y : a.y - r) - body.transform.position.y;
            Vector3 p = body.transform.position;
            float top = float.NegativeInfinity;
            foreach (BoxCollider g in All().OfType<BoxCollider>().Where(g => g.gameObject.layer == ground))
            {
                Vector3 min = g.Min, max = g.Max;
                if (p.x >= min.x && p.x <= max.x && p.z >= min.z && p.z <= max.z)
                {
                    top = Math.Max(top, max.y);
                }
            }
            return top - bottom;
        }

        // the nearest point of the ground (the NavMesh) to p, `margin` inside its edges, as a path to a point off it ends
        internal static Vector3 OnGround(Vector3 p, float margin)
        {
            foreach (BoxCollider g in All().OfType<BoxCollider>().Where(g => g.gameObject.layer == ground))
            {
                Vector3 min = g.Min, max = g.Max;
                return new Vector3(Mathf.Clamp(p.x, min.x + margin, max.x - margin), p.y, Mathf.Clamp(p.z, min.z + margin, max.z - margin));
            }
            return p;
        }

        // distance between two shapes (negative when they overlap by more than touching)
        static float Gap(Collider x, Collider y)
        {
            BoxCollider bx = x as BoxCollider, by = y as BoxCollider;
            if (bx != null && by != null)
            {
                Vector3 a0 = bx.Min, a1 = bx.Max, b0 = by.Min, b1 = by.Max;
                float dx = Math.Max(a0.x - b1.x, b0.x - a1.x), dy = Math.Max(a0.y - b1.y, b0.y - a1.y), dz = Math.Max(a0.z - b1.z, b0.z - a1.z);
                return Math.Max(dx, Math.Max(dy, dz));
            }
            if (bx != null || by != null)
            {
                BoxCollider box = bx ?? by;
                Collider other = bx != null ? y : x;
                Vector3 a, b;
                float r;
                other.Shape(out a, out b, out r);
                Vector3 best = SegmentClosest(a, b, box);
                return (box.Closest(best) - best).magnitude - r;
            }
            Vector3 a1s, b1s, a2s, b2s;
            float r1, r2;
            x.Shape(out a1s, out b1s, out r1);
            y.Shape(out a2s, out b2s, out r2);
            return SegmentDistance(a1s, b1s, a2s, b2s) - r1 - r2;
        }

        static Vector3 SegmentClosest(Vector3 a, Vector3 b, BoxCollider box)
        {
            Vector3 best = a;
            float bestD = float.MaxValue;
            for (int i = 0; i <= 8; ++i)
            {
                Vector3 p = Vector3.Lerp(a, b, i / 8f);
                float d = (box.Closest(p) - p).sqrMagnitude;
                if (d < bestD)
                {
                    bestD = d;
                    best = p;
                }
            }
            return best;
        }

        // both segments are vertical (or points)
        static float SegmentDistance(Vector3 a1, Vector3 b1, Vector3 a2, Vector3 b2)
        {
            float dx = a1.x - a2.x, dz = a1.z - a2.z;
            float gap = Math.Max(0, Math.Max(a1.y - b2.y, a2.y - b1.y));
            return (float)Math.Sqrt(dx * dx + dz * dz + gap * gap);
        }

        static bool Contains(Collider c, Vector3 p)
        {
            BoxCollider box = c as BoxCollider;
            if (box != null)
            {
                return (box.Closest(p) - p).sqrMagnitude < 1e-8f;
            }
            Vector3 a, b;
            float r;
            c.Shape(out a, out b, out r);
            return SegmentDistance(a, b, p, p) < r;
        }

        // the first solid collider (the ground too) that holds the point
        internal static Collider SolidAt(Vector3 p)
        {
            return All().FirstOrDefault(c => !c.isTrigger && Contains(c, p));
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers); }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider c in All().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                BoxCollider box = c as BoxCollider;
                float d;
                if (box != null)
                {
                    d = (box.Closest(position) - position).magnitude;
                }
                else
                {
                    Vector3 a, b;
                    float r;
                    c.Shape(out a, out b, out r);
                    d = SegmentDistance(a, b, position, position) - r;
                }
                if (d <= radius)
                {
                    hits.Add(c);
                }
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool found = false;
            foreach (Collider c in All().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                if (Contains(c, ray.origin))
                {
                    continue;
                }
                float t = Hit(c, ray);
                if (t >= 0 && t <= best)
                {
                    best = t;
                    found = true;
                    // Only collider and point are set on the hit, while Unity also fills normal,
                    // distance and the other fields.
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(t) };
                }
            }
            return found;
        }

        // the distance along the ray to the shape, or -1
        static float Hit(Collider c, Ray ray)
        {
            Vector3 o = ray.origin, d = ray.direction;
            BoxCollider box = c as BoxCollider;
            if (box != null)
            {
                Vector3 min = box.Min, max = box.Max;
                float t0 = 0, t1 = float.MaxValue;
                float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
                for (int i = 0; i < 3; ++i)
                {
                    if (Math.Abs(ds[i]) < 1e-8f)
                    {
                        if (os[i] < mins[i] || os[i] > maxs[i])
                        {
                            return -1;
                        }
                        continue;
                    }
                    float ta = (mins[i] - os[i]) / ds[i], tb = (maxs[i] - os[i]) / ds[i];
                    t0 = Math.Max(t0, Math.Min(ta, tb));
                    t1 = Math.Min(t1, Math.Max(ta, tb));
                }
                return t0 <= t1 ? t0 : -1;
            }
            Vector3 a, b;
            float r;
            c.Shape(out a, out b, out r);
            // the vertical cylinder between a and b
            float best = -1;
            float qa = d.x * d.x + d.z * d.z;
            float px = o.x - a.x, pz = o.z - a.z;
            if (qa > 1e-8f)
            {
                float qb = 2 * (px * d.x + pz * d.z), qc = px * px + pz * pz - r * r;
                float disc = qb * qb - 4 * qa * qc;
                if (disc >= -1e-4f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / (2 * qa);
                    float y = o.y + d.y * t;
                    if (t >= 0 && y >= a.y && y <= b.y)
                    {
                        best = t;
                    }
                }
            }
            foreach (Vector3 s in new[] { a, b })
            {
                Vector3 m = o - s;
                float sb = Vector3.Dot(m, d), sc = m.sqrMagnitude - r * r;
                float disc = sb * sb - sc;
                // a ray that grazes the round end within a centimetre touches it (a ray along the ground from one
                // character's feet meets another's)
                if (disc >= -1e-4f)
                {
                    float t = -sb - (float)Math.Sqrt(Math.Max(0, disc));
                    if (t >= 0 && (best < 0 || t < best))
                    {
                        best = t;
                    }
                }
            }
            return best;
        }

        static GameObject Body(Collider c)
        {
            Rigidbody rb = c.attachedRigidbody;
            return rb != null ? rb.gameObject : c.gameObject;
        }

        // moves the bodies, then sends OnTrigger*/OnCollision* for the pairs that begin, stay or end touching
        internal static void Step(List<GameObject> live)
        {
            foreach (Rigidbody rb in live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
            {
                if (rb.Integrate(Time.fixedDeltaTime))
                {
                    Landed(rb);
                }
            }
            List<Collider> all = All(Engine.Live()).Where(c => c.gameObject.layer != ground).ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; ++i)
            {
                for (int j = i + 1; j < all.Count; ++j)
                {
                    Collider x = all[i], y = all[j];
                    Rigidbody rx = x.attachedRigidbody, ry = y.attachedRigidbody;
                    if (rx == null && ry == null || rx != null && ReferenceEquals(rx, ry))
                    {
                        continue;
                    }
                    if (rx != null && !rx.detectCollisions || ry != null && !ry.detectCollisions)
                    {
                        continue;
                    }
                    // Here, pairs of two kinematic bodies, or of a kinematic body and a collider
                    // with no body, still get OnCollision messages, which Unity does not send for
                    // such pairs.
                    float gap = Gap(x, y);
                    if (gap < 0)
                    {
                        now.Add((x, y));
                        if (!x.isTrigger && !y.isTrigger)
                        {
                            Separate(x, rx, y, ry, -gap);
                        }
                    }
                }
            }
            foreach ((Collider, Collider) p in now)
            {
                Message(p, touching.Contains(p) ? "Stay" : "Enter");
            }
            foreach ((Collider, Collider) p in touching.Where(p => !now.Contains(p)).ToList())
            {
                if (!p.Item1.destroyed && !p.Item2.destroyed)
                {
                    Message(p, "Exit");
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        // a body that falls onto the ground touches it once (the ground's pairs are not followed otherwise)
        static void Landed(Rigidbody rb)
        {
            Vector3 p = rb.transform.position;
            BoxCollider g = All().OfType<BoxCollider>().FirstOrDefault(b => b.gameObject.layer == ground && p.x >= b.Min.x && p.x <= b.Max.x && p.z >= b.Min.z && p.z <= b.Max.z);
            if (g == null)
            {
                return;
            }
            foreach (Collider c in rb.GetComponents<Collider>().Where(c => c.Live).ToList())
            {
                Message((c, g), "Enter");
            }
        }

        // pushes a moving body out of a solid one, sideways
        static void Separate(Collider x, Rigidbody rx, Collider y, Rigidbody ry, float depth)
        {
            bool mx = rx != null && !rx.isKinematic, my = ry != null && !ry.isKinematic;
            if (!mx && !my)
            {
                return;
            }
            // from a box, away from its nearest point (a wall's transform need not be at its centre)
            Vector3 px = Body(x).transform.position, py = Body(y).transform.position;
            Vector3 d = (x is BoxCollider ? ((BoxCollider)x).Closest(py) : px) - (y is BoxCollider ? ((BoxCollider)y).Closest(px) : py);
            d.y = 0;
            if (d.sqrMagnitude < 1e-8f)
            {
                d = Vector3.right;
            }
            d = d.normalized;
            // each body gives way the less the more drag holds it (together a hair beyond touching, so that the pair
            // ends), and loses the velocity that drives it into the other
            float kx = mx ? 1 / (1 + rx.drag) : 0, ky = my ? 1 / (1 + ry.drag) : 0, push = (depth + 1e-4f) / (kx + ky);
            if (mx)
            {
                rx.transform.position += d * push * kx;
                rx.velocity -= d * Math.Min(0, Vector3.Dot(rx.velocity, d));
            }
            if (my)
            {
                ry.transform.position -= d * push * ky;
                ry.velocity -= d * Math.Max(0, Vector3.Dot(ry.velocity, d));
            }
        }

        static void Message((Collider, Collider) p, string phase)
        {
            Collider x = p.Item1, y = p.Item2;
            if (x.isTrigger || y.isTrigger)
            {
                Engine.Send(x.gameObject, "OnTrigger" + phase, y);
                Engine.Send(y.gameObject, "OnTrigger" + phase, x);
                return;
            }
            Engine.Send(Body(x), "OnCollision" + phase, new Collision { collider = y, contacts = Contact(x, y) });
            Engine.Send(Body(y), "OnCollision" + phase, new Collision { collider = x, contacts = Contact(y, x) });
        }

        // one contact as the body of `self` meets `other`: the point of the other shape nearest to the body, with the
        // normal from there toward the body (a wall's face, not its centre)
        static ContactPoint[] Contact(Collider self, Collider other)
        {
            Vector3 p = Body(self).transform.position, q;
            BoxCollider box = other as BoxCollider;
            if (box != null)
            {
                q = box.Closest(p);
            }
            else
            {
                Vector3 a, b;
                float r;
                other.Shape(out a, out b, out r);
                Vector3 c = new Vector3(a.x, Mathf.Clamp(p.y, a.y, b.y), a.z);
                q = c + (p - c).normalized * r;
            }
            return new[] { new ContactPoint { point = q, normal = (p - q).normalized } };
        }
    }
}
