// Stand-in for the Unity engine (UnityEngine), written here: physics queries over the world boxes of the
// scene's colliders, colliders, rigidbodies (no simulation), the character controller and layers.
using System;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, out RaycastHit _, maxDistance, layerMask, true);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, out hitInfo, maxDistance, layerMask, true);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, true);
        }

        // Nearest hit among the world boxes of enabled colliders on active objects in the scene. A box that
        // holds the origin is not hit, as in Unity. Triggers are hit unless told otherwise (the controller's own probes).
        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, bool triggers)
        {
            hitInfo = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c || !c.enabled || (c.isTrigger && !triggers) || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // Every collider is tested as its axis-aligned world box, so a sphere, a rotated
                // box or a controller is hit at that box's faces. Unity tests the collider's
                // actual shape.
                if (!HitBox(c.bounds, origin, dir, out float t, out Vector3 n) || t > maxDistance + 1e-4f) continue;
                if (found && t >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * t, normal = n, distance = t, collider = c };
            }
            return found;
        }

        static bool HitBox(Bounds b, Vector3 o, Vector3 d, out float tNear, out Vector3 normal)
        {
            tNear = float.NegativeInfinity; normal = Vector3.zero;
            float tFar = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tNear)
                {
                    tNear = t1;
                    normal = Vector3.zero;
                    if (i == 0) normal.x = -Math.Sign(di); else if (i == 1) normal.y = -Math.Sign(di); else normal.z = -Math.Sign(di);
                }
                if (t2 < tFar) tFar = t2;
            }
            return tNear >= 0f && tNear <= tFar;
        }

        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        // The world box of a local box (center, size) under a transform: rotated, then bounded on the axes.
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 s = Vector3.Scale(size, t.lossyScale) * 0.5f;
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(s.x, 0f, 0f), ay = r * new Vector3(0f, s.y, 0f), az = r * new Vector3(0f, 0f, s.z);
            Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(t.TransformPoint(center), e * 2f);
        }

        internal static float MaxScale(Transform t)
        {
            Vector3 s = t.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        // The transform's unit box; the shaped colliders narrow it.
        public virtual Bounds bounds { get { return Physics.WorldBox(transform, Vector3.zero, Vector3.one); } }
        public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        public override Bounds bounds { get { return Physics.WorldBox(transform, center, size); } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public override Bounds bounds
        {
            get { float d = 2f * radius * Physics.MaxScale(transform); return new Bounds(transform.TransformPoint(center), new Vector3(d, d, d)); }
        }
    }

    /// <summary>
    /// MeshCollider keeps the base class's unit box of its transform. Unity collides with the
    /// assigned mesh.
    /// </summary>
    public class MeshCollider : Collider { }

    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;

        public override Bounds bounds { get { return Physics.WorldBox(transform, center, new Vector3(2f * radius, height, 2f * radius)); } }

        // Grounded when a collider lies within 0.1 below the bottom of the controller.
        public bool isGrounded
        {
            // The ground is probed again on every read. Unity's isGrounded reports whether the
            // last Move touched the ground.
            get { Bounds b = bounds; return Physics.Cast(new Vector3(b.center.x, b.min.y + 0.01f, b.center.z), Vector3.down, out RaycastHit _, 0.11f, Physics.DefaultRaycastLayers, false); }
        }

        // Translates the transform; a downward move stops on the first collider below the controller's bottom.
        public CollisionFlags Move(Vector3 motion)
        {
            // Only downward motion is checked, so sideways and upward moves pass through
            // colliders. Unity's controller collides and slides in every direction.
            CollisionFlags flags = CollisionFlags.None;
            if (motion.y < 0f)
            {
                Bounds b = bounds;
                if (Physics.Cast(new Vector3(b.center.x, b.min.y + 0.01f, b.center.z), Vector3.down, out RaycastHit hit, 0.01f - motion.y, Physics.DefaultRaycastLayers, false)
                    && hit.point.y > b.min.y + motion.y)
                {
                    motion.y = Mathf.Min(0f, hit.point.y - b.min.y);
                    flags = CollisionFlags.Below;
                }
            }
            transform.position = transform.position + motion;
            return flags;
        }
    }

    [Flags] public enum CollisionFlags { None = 0, Below = 4 }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1 }

    // Holds what the code sets and applies forces to the velocity; the host's part moves bodies if it wants.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        [SerializeField] float m_Mass = 1f;
        [SerializeField] bool m_UseGravity = true;
        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        /// <summary>
        /// The velocity changes at once here. Unity applies added forces during its next physics
        /// step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force = force / mass;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force = force * Time.fixedDeltaTime;
            velocity = velocity + force;
        }

        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table. Unity reads them from the project's layer
        /// settings.
        /// </summary>
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
            s_Names[8] = "Environment"; s_Names[9] = "Level Editor"; s_Names[10] = "Player";
        }

        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
