// Stand-in for the Unity engine: physics, written from what the project's code calls. Plain geometry on the
// colliders the live scene holds, no solver:
// - Shapes, in world space from the collider's transform (position, rotation, lossy scale): a BoxCollider is
//   an oriented box; a SphereCollider a sphere; a CapsuleCollider a capsule along its direction; a
//   MeshCollider the oriented box of its mesh's bounds; a TerrainCollider the height field of the Terrain on
//   its object (heights sampled bilinearly, queried in the vertical). A collider counts while it is enabled
//   and its object is active in a loaded scene.
// - Physics.Raycast / SphereCast return the nearest collider on the mask that the ray (or the sphere swept
//   along it; against a box the box is grown by the radius) meets within the distance; one that the ray
//   starts inside is not hit, as with the engine. Trigger colliders are hit too (the engine's default).
//   RaycastHit.point is where the ray meets the surface (for a sphere cast, the point of the collider
//   nearest the sphere's centre when it touches). Physics.CheckSphere: any collider on the mask within the
//   radius. Collider.Raycast: that collider alone.
// - A scene's floor is a collider the host adds to the scene on the layer the code casts for, e.g.
//   a GameObject on LayerMask.NameToLayer("Terrain") with a BoxCollider { size = (200, 1, 200) } whose
//   top is at the ground height.
// - The fixed step (EngineHost.Frame, after FixedUpdate) moves each live, non-kinematic Rigidbody by its
//   velocity (gravity added first when useGravity; frozen position axes kept), then raises
//   OnTriggerEnter(Collider) / OnTriggerExit(Collider) on both objects (and on the object of an attached
//   Rigidbody) when a trigger collider starts or stops overlapping another collider, at least one of the
//   two having a Rigidbody. A collider that is disabled, deactivated or destroyed while inside leaves
//   without OnTriggerExit, as with the engine.
// - Not done: bodies are not stopped by what they meet (no contacts, no OnCollisionEnter), there is no
//   layer collision matrix.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [System.Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112,
        FreezeAll = 126
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, Math.Max(radius, 0f), maxDistance, layerMask, out hitInfo);
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (var c in Collider.Live())
                if (OnMask(c, layerMask) && ColliderShape.Of(c).Distance(position) <= radius) return true;
            return false;
        }

        static bool OnMask(Collider c, int layerMask) { int layer = c.gameObject.layer; return layer >= 0 && layer < 32 && (layerMask & (1 << layer)) != 0; }

        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            var d = direction.normalized;
            if (d.sqrMagnitude == 0f || !(maxDistance >= 0f)) return false;
            Collider best = null;
            ColliderShape bestShape = null;
            float bestT = float.PositiveInfinity;
            foreach (var c in Collider.Live())
            {
                if (!OnMask(c, layerMask)) continue;
                var shape = ColliderShape.Of(c);
                if (shape.Cast(origin, d, radius, maxDistance, out float t) && t < bestT) { bestT = t; best = c; bestShape = shape; }
            }
            if (best == null) return false;
            var centre = origin + d * bestT;
            hitInfo = new RaycastHit(radius > 0f ? bestShape.ClosestPoint(centre) : centre, best);
            return true;
        }

        internal static bool Cast(Collider collider, Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            if (!collider.IsLive || !ColliderShape.Of(collider).Cast(ray.origin, ray.direction, 0f, maxDistance, out float t)) return false;
            hitInfo = new RaycastHit(ray.origin + ray.direction * t, collider);
            return true;
        }

        // The fixed step: bodies move by their velocity, then the trigger overlaps are compared with the last step's.

        static readonly Dictionary<long, KeyValuePair<Collider, Collider>> s_Touching = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        internal static void Step(float deltaTime)
        {
            foreach (var body in Rigidbody.Live()) body.Integrate(deltaTime);

            var colliders = Collider.Live().ToArray();
            var shapes = colliders.ToDictionary(c => c, c => ColliderShape.Of(c));
            var now = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            foreach (var trigger in colliders)
            {
                if (!trigger.isTrigger) continue;
                foreach (var other in colliders)
                {
                    if (ReferenceEquals(other, trigger) || other.isTrigger && other.GetInstanceID() < trigger.GetInstanceID()) continue;
                    var body = trigger.attachedRigidbody;
                    var otherBody = other.attachedRigidbody;
                    if (body == null && otherBody == null || body != null && ReferenceEquals(body, otherBody)) continue;
                    if (!shapes[trigger].Overlaps(shapes[other])) continue;
                    now[Key(trigger, other)] = new KeyValuePair<Collider, Collider>(trigger, other);
                }
            }
            foreach (var pair in now)
                if (!s_Touching.ContainsKey(pair.Key)) { Notify("OnTriggerEnter", pair.Value.Key, pair.Value.Value); }
            foreach (var pair in s_Touching.ToArray())
            {
                if (now.ContainsKey(pair.Key)) continue;
                var a = pair.Value.Key;
                var b = pair.Value.Value;
                if (a.IsLive && b.IsLive) Notify("OnTriggerExit", a, b);
            }
            s_Touching.Clear();
            foreach (var pair in now) s_Touching[pair.Key] = pair.Value;
        }

        internal static void Reset() { s_Touching.Clear(); }

        static long Key(Collider a, Collider b)
        {
            long x = Math.Min(a.GetInstanceID(), b.GetInstanceID()), y = Math.Max(a.GetInstanceID(), b.GetInstanceID());
            return (x << 32) ^ (y & 0xFFFFFFFFL);
        }

        static void Notify(string message, Collider a, Collider b)
        {
            Send(message, a, b);
            if (a.IsLive && b.IsLive) Send(message, b, a);
        }

        // The message goes to the collider's object, and to its rigidbody's object when that is another one.
        static void Send(string message, Collider to, Collider other)
        {
            var go = to.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            var body = to.attachedRigidbody;
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }

    // A collider's shape in world space: a box, a capsule (a sphere when both ends meet), or a height field.
    sealed class ColliderShape
    {
        enum Kind { None, Box, Capsule, HeightField }

        Kind m_Kind;
        Vector3 m_Centre;
        Quaternion m_Rotation = Quaternion.identity;
        Vector3 m_Half;
        Vector3 m_A, m_B;
        float m_Radius;
        TerrainData m_Terrain;

        public static ColliderShape Of(Collider c)
        {
            var t = c.transform;
            var scale = t.lossyScale;
            switch (c)
            {
                case BoxCollider box:
                    return Box(t.TransformPoint(box.center), t.rotation, Abs(Vector3.Scale(box.size, scale)) * 0.5f);
                case MeshCollider mesh:
                    if (mesh.sharedMesh == null) return new ColliderShape();
                    var bounds = mesh.sharedMesh.bounds;
                    return Box(t.TransformPoint(bounds.center), t.rotation, Abs(Vector3.Scale(bounds.size, scale)) * 0.5f);
                case SphereCollider sphere:
                {
                    var centre = t.TransformPoint(sphere.center);
                    float r = sphere.radius * Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
                    return new ColliderShape { m_Kind = Kind.Capsule, m_A = centre, m_B = centre, m_Radius = r };
                }
                case CapsuleCollider capsule:
                {
                    int axis = Mathf.Clamp(capsule.direction, 0, 2);
                    float[] s = { Math.Abs(scale.x), Math.Abs(scale.y), Math.Abs(scale.z) };
                    float r = capsule.radius * Math.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
                    float half = Math.Max(capsule.height * s[axis] * 0.5f - r, 0f);
                    var along = t.rotation * (axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward);
                    var centre = t.TransformPoint(capsule.center);
                    return new ColliderShape { m_Kind = Kind.Capsule, m_A = centre - along * half, m_B = centre + along * half, m_Radius = r };
                }
                case TerrainCollider _:
                {
                    var terrain = c.GetComponent<Terrain>();
                    if (terrain == null || terrain.terrainData == null) return new ColliderShape();
                    return new ColliderShape { m_Kind = Kind.HeightField, m_Centre = t.position, m_Terrain = terrain.terrainData };
                }
            }
            return new ColliderShape();
        }

        static ColliderShape Box(Vector3 centre, Quaternion rotation, Vector3 half) { return new ColliderShape { m_Kind = Kind.Box, m_Centre = centre, m_Rotation = rotation, m_Half = half }; }
        static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        // The nearest point of the shape to p (p itself when inside).
        public Vector3 ClosestPoint(Vector3 p)
        {
            switch (m_Kind)
            {
                case Kind.Box:
                {
                    var local = Quaternion.Inverse(m_Rotation) * (p - m_Centre);
                    var clamped = new Vector3(Mathf.Clamp(local.x, -m_Half.x, m_Half.x), Mathf.Clamp(local.y, -m_Half.y, m_Half.y), Mathf.Clamp(local.z, -m_Half.z, m_Half.z));
                    return m_Centre + m_Rotation * clamped;
                }
                case Kind.Capsule:
                {
                    var onAxis = ClosestOnSegment(m_A, m_B, p);
                    var away = p - onAxis;
                    float distance = away.magnitude;
                    return distance <= m_Radius ? p : onAxis + away * (m_Radius / distance);
                }
                case Kind.HeightField:
                    if (!HeightAt(p.x, p.z, out float h)) return p + Vector3.up * float.PositiveInfinity;
                    return p.y <= h ? p : new Vector3(p.x, h, p.z);
            }
            return p + Vector3.up * float.PositiveInfinity;
        }

        public float Distance(Vector3 p)
        {
            if (m_Kind == Kind.None) return float.PositiveInfinity;
            if (m_Kind == Kind.HeightField) return HeightAt(p.x, p.z, out float h) ? Math.Max(p.y - h, 0f) : float.PositiveInfinity;
            return (ClosestPoint(p) - p).magnitude;
        }

        // The distance along the unit direction d at which a sphere of the given radius (0: a ray) swept from o first
        // touches the shape, within maxDistance; false when it starts touching or never does.
        public bool Cast(Vector3 o, Vector3 d, float radius, float maxDistance, out float t)
        {
            t = 0f;
            switch (m_Kind)
            {
                case Kind.Box: return CastBox(o, d, radius, maxDistance, out t);
                case Kind.Capsule: return CastCapsule(o, d, radius, maxDistance, out t);
                case Kind.HeightField: return CastHeightField(o, d, radius, maxDistance, out t);
            }
            return false;
        }

        bool CastBox(Vector3 o, Vector3 d, float radius, float maxDistance, out float t)
        {
            t = 0f;
            var inverse = Quaternion.Inverse(m_Rotation);
            var lo = inverse * (o - m_Centre);
            var ld = inverse * d;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float origin = Get(lo, i), dir = Get(ld, i), extent = Get(m_Half, i) + radius;
                if (Math.Abs(dir) < 1e-7f)
                {
                    if (origin < -extent || origin > extent) return false;
                    continue;
                }
                float t1 = (-extent - origin) / dir, t2 = (extent - origin) / dir;
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f || near > maxDistance) return false;
            t = near;
            return true;
        }

        bool CastCapsule(Vector3 o, Vector3 d, float radius, float maxDistance, out float t)
        {
            t = 0f;
            float r = m_Radius + radius;
            if ((ClosestOnSegment(m_A, m_B, o) - o).magnitude < r) return false;
            float best = float.PositiveInfinity;
            if (CastSphere(o, d, m_A, r, out float ta)) best = Math.Min(best, ta);
            if (CastSphere(o, d, m_B, r, out float tb)) best = Math.Min(best, tb);
            var axis = m_B - m_A;
            float length = axis.magnitude;
            if (length > 1e-6f)
            {
                var u = axis / length;
                var m = o - m_A;
                var dPerp = d - u * Vector3.Dot(d, u);
                var mPerp = m - u * Vector3.Dot(m, u);
                float a = Vector3.Dot(dPerp, dPerp), b = 2f * Vector3.Dot(mPerp, dPerp), c = Vector3.Dot(mPerp, mPerp) - r * r;
                float disc = b * b - 4f * a * c;
                if (a > 1e-9f && disc >= 0f)
                {
                    float tc = (-b - (float)Math.Sqrt(disc)) / (2f * a);
                    float s = Vector3.Dot(m + d * tc, u);
                    if (tc >= 0f && s >= 0f && s <= length) best = Math.Min(best, tc);
                }
            }
            if (best > maxDistance) return false;
            t = best;
            return true;
        }

        static bool CastSphere(Vector3 o, Vector3 d, Vector3 centre, float r, out float t)
        {
            t = 0f;
            var oc = o - centre;
            float b = Vector3.Dot(oc, d), c = Vector3.Dot(oc, oc) - r * r;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        // Marches along the part of the ray over the field, in steps of half a cell, then refines the crossing.
        bool CastHeightField(Vector3 o, Vector3 d, float radius, float maxDistance, out float t)
        {
            t = 0f;
            Func<float, float> above = s =>
            {
                var p = o + d * s;
                return HeightAt(p.x, p.z, out float h) ? p.y - radius - h : float.PositiveInfinity;
            };
            var size = m_Terrain.size;
            float cell = Math.Max(Math.Min(size.x / Math.Max(m_Terrain.heightmapWidth - 1, 1), size.z / Math.Max(m_Terrain.heightmapHeight - 1, 1)) * 0.5f, 1e-3f);
            // Clip the ray to the field's box (grown by the radius below and above).
            float near = 0f, far = maxDistance;
            var min = m_Centre - Vector3.up * radius;
            var max = m_Centre + size + Vector3.up * radius;
            for (int i = 0; i < 3; i++)
            {
                float origin = Get(o, i), dir = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Math.Abs(dir) < 1e-7f) { if (origin < lo || origin > hi) return false; continue; }
                float t1 = (lo - origin) / dir, t2 = (hi - origin) / dir;
                if (t1 > t2) { float swap = t1; t1 = t2; t2 = swap; }
                near = Math.Max(near, t1);
                far = Math.Min(far, t2);
                if (near > far) return false;
            }
            if (above(0f) <= 0f) return false;
            float step = Math.Max(cell, (far - near) / 4096f);
            float previous = near;
            if (above(near) <= 0f) { t = near; return near >= 0f; }
            for (float s = Math.Min(near + step, far); ; s = Math.Min(s + step, far))
            {
                if (above(s) <= 0f)
                {
                    float lo = previous, hi = s;
                    for (int k = 0; k < 32; k++) { float mid = (lo + hi) * 0.5f; if (above(mid) <= 0f) hi = mid; else lo = mid; }
                    t = hi;
                    return true;
                }
                if (s >= far) return false;
                previous = s;
            }
        }

        bool HeightAt(float x, float z, out float height)
        {
            height = 0f;
            var size = m_Terrain.size;
            float u = (x - m_Centre.x) / size.x, v = (z - m_Centre.z) / size.z;
            if (!(u >= 0f && u <= 1f && v >= 0f && v <= 1f)) return false;
            int w = m_Terrain.heightmapWidth, h = m_Terrain.heightmapHeight;
            float fx = u * (w - 1), fz = v * (h - 1);
            int x0 = Math.Min((int)fx, w - 1), z0 = Math.Min((int)fz, h - 1);
            int x1 = Math.Min(x0 + 1, w - 1), z1 = Math.Min(z0 + 1, h - 1);
            float tx = fx - x0, tz = fz - z0;
            float h00 = m_Terrain.HeightAt(x0, z0), h10 = m_Terrain.HeightAt(x1, z0), h01 = m_Terrain.HeightAt(x0, z1), h11 = m_Terrain.HeightAt(x1, z1);
            float a = h00 + (h10 - h00) * tx;
            float b = h01 + (h11 - h01) * tx;
            height = m_Centre.y + (a + (b - a) * tz) * size.y;
            return true;
        }

        // Overlap of two shapes, for triggers.
        public bool Overlaps(ColliderShape other)
        {
            if (m_Kind == Kind.None || other.m_Kind == Kind.None) return false;
            if (m_Kind == Kind.HeightField) return other.Below(this);
            if (other.m_Kind == Kind.HeightField) return Below(other);
            if (m_Kind == Kind.Capsule && other.m_Kind == Kind.Capsule)
                return SegmentDistance(m_A, m_B, other.m_A, other.m_B) <= m_Radius + other.m_Radius;
            if (m_Kind == Kind.Capsule) return other.SegmentToBox(m_A, m_B) <= m_Radius;
            if (other.m_Kind == Kind.Capsule) return SegmentToBox(other.m_A, other.m_B) <= other.m_Radius;
            return BoxesOverlap(this, other);
        }

        // Whether some lowest point of this shape is at or below the height field.
        bool Below(ColliderShape field)
        {
            IEnumerable<Vector3> points;
            if (m_Kind == Kind.Capsule) points = new[] { m_A - Vector3.up * m_Radius, m_B - Vector3.up * m_Radius };
            else
            {
                var corners = new List<Vector3> { m_Centre };
                for (int i = 0; i < 8; i++)
                    corners.Add(m_Centre + m_Rotation * new Vector3((i & 1) != 0 ? m_Half.x : -m_Half.x, (i & 2) != 0 ? m_Half.y : -m_Half.y, (i & 4) != 0 ? m_Half.z : -m_Half.z));
                points = corners;
            }
            foreach (var p in points)
                if (field.HeightAt(p.x, p.z, out float h) && p.y <= h) return true;
            return false;
        }

        // The distance from a segment to this box: the distance to a convex shape is convex along the segment.
        float SegmentToBox(Vector3 a, Vector3 b)
        {
            float lo = 0f, hi = 1f;
            for (int k = 0; k < 48; k++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Distance(a + (b - a) * m1) <= Distance(a + (b - a) * m2)) hi = m2; else lo = m1;
            }
            return Math.Min(Distance(a + (b - a) * ((lo + hi) * 0.5f)), Math.Min(Distance(a), Distance(b)));
        }

        // Separating axes of two oriented boxes.
        static bool BoxesOverlap(ColliderShape p, ColliderShape q)
        {
            var pa = new[] { p.m_Rotation * Vector3.right, p.m_Rotation * Vector3.up, p.m_Rotation * Vector3.forward };
            var qa = new[] { q.m_Rotation * Vector3.right, q.m_Rotation * Vector3.up, q.m_Rotation * Vector3.forward };
            var between = q.m_Centre - p.m_Centre;
            var axes = new List<Vector3>(pa.Concat(qa));
            foreach (var x in pa) foreach (var y in qa) axes.Add(Vector3.Cross(x, y));
            foreach (var axis in axes)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                float rp = 0f, rq = 0f;
                for (int i = 0; i < 3; i++)
                {
                    rp += Get(p.m_Half, i) * Math.Abs(Vector3.Dot(pa[i], axis));
                    rq += Get(q.m_Half, i) * Math.Abs(Vector3.Dot(qa[i], axis));
                }
                if (Math.Abs(Vector3.Dot(between, axis)) > rp + rq) return false;
            }
            return true;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float lengthSq = ab.sqrMagnitude;
            if (lengthSq < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSq);
        }

        // The shortest distance between segments p1-q1 and p2-q2.
        static float SegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) return r.magnitude;
            if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
        }
    }

    public struct RaycastHit
    {
        Vector3 m_Point;
        Collider m_Collider;

        internal RaycastHit(Vector3 point, Collider collider) { m_Point = point; m_Collider = collider; }

        public Vector3 point { get { return m_Point; } }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; }
        public Vector3 normal { get; }
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public ContactPoint[] contacts { get; } = new ContactPoint[0];
    }

    public struct LayerMask
    {
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        // The project's own layer names are not shipped, so a name never seen before takes the next free user layer (8 to 31).
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                int index = System.Array.IndexOf(s_Names, layerName);
                if (index >= 0) return index;
                for (int i = 8; i < s_Names.Length; i++)
                    if (s_Names[i].Length == 0) { s_Names[i] = layerName; return i; }
            }
            return -1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Length ? s_Names[layer] : ""; }
    }

    public class Collider : Component
    {
        static readonly List<Collider> s_All = new List<Collider>();

        public Collider() { lock (s_All) s_All.Add(this); }

        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        internal bool IsLive { get { return enabled && !m_Destroyed && m_GameObject != null && m_GameObject.IsLive; } }

        // The colliders in the loaded scenes.
        internal static List<Collider> Live()
        {
            lock (s_All)
            {
                s_All.RemoveAll(c => c.m_Destroyed);
                return s_All.Where(c => c.IsLive).ToList();
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Physics.Cast(this, ray, maxDistance, out hitInfo); }
    }

    public class BoxCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public Vector3 size { get; set; } = Vector3.one;
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public int direction { get; set; } = 1;
    }

    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public class TerrainCollider : Collider { }

    public class Rigidbody : Component
    {
        static readonly List<Rigidbody> s_All = new List<Rigidbody>();

        public Rigidbody() { lock (s_All) s_All.Add(this); }

        [field: SerializeField] public Vector3 velocity { get; set; }
        [field: SerializeField] public bool isKinematic { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;
        [field: SerializeField] public RigidbodyInterpolation interpolation { get; set; }
        [field: SerializeField] public RigidbodyConstraints constraints { get; set; }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        internal static List<Rigidbody> Live()
        {
            lock (s_All)
            {
                s_All.RemoveAll(b => b.m_Destroyed);
                return s_All.Where(b => b.m_GameObject != null && b.m_GameObject.IsLive).ToList();
            }
        }

        // One fixed step of free motion: gravity, then the velocity, with frozen axes kept.
        internal void Integrate(float deltaTime)
        {
            if (isKinematic || m_Destroyed) return;
            if (useGravity) velocity += Physics.gravity * deltaTime;
            var move = velocity * deltaTime;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) move.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) move.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) move.z = 0f;
            if (move.sqrMagnitude > 0f) transform.position += move;
        }
    }
}
