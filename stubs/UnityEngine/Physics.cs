// Plain stand-in for Unity's physics: colliders are axis-aligned boxes in world space (rotation ignored),
// rigidbodies move by their velocity each fixed step, and overlaps that begin send collision or trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Rigidbody : Component
    {
        /// <summary>
        /// The only motion a body gets is its velocity, with no gravity, mass, drag or forces,
        /// while Unity applies gravity to a rigidbody by default.
        /// </summary>
        public Vector3 velocity { get; set; }
        public bool freezeRotation { get; set; }
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private bool m_Enabled = true;
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parentField)
                {
                    var rb = t.go.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>Centre and size in local space, before the object's scale; false when the collider has no shape.</summary>
        internal virtual bool LocalBox(out Vector3 center, out Vector3 size) { center = size = Vector3.zero; return false; }

        internal bool WorldBox(out Vector3 min, out Vector3 max)
        {
            min = max = Vector3.zero;
            if (!LocalBox(out var center, out var size)) return false;
            Vector3 scale = transform.lossyScale;
            Vector3 c = transform.position + Vector3.Scale(scale, center);
            Vector3 half = Vector3.Scale(scale, size) / 2;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = c - half; max = c + half;
            return true;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override bool LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; return true; }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override bool LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (radius * 2); return true; }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get; set; }
        internal override bool LocalBox(out Vector3 c, out Vector3 s)
        {
            c = m_Mesh == null ? Vector3.zero : m_Mesh.boundsCenter;
            s = m_Mesh == null ? Vector3.zero : m_Mesh.boundsSize;
            return m_Mesh != null;
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider == null ? null : (collider.attachedRigidbody ?? (Component)collider).transform;
    }

    public class Physics
    {
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => _touching.Clear();

        internal static List<Collider> ActiveColliders() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(origin, direction, out hitInfo, maxDistance, ~0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, direction, out hitInfo, maxDistance, c => (layerMask & (1 << c.gameObject.layer)) != 0);

        /// <summary>The nearest collider that the ray enters within maxDistance; one the ray starts inside is not hit.</summary>
        internal static bool Cast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, Func<Collider, bool> accept)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.magnitude < 1e-6f) return false;
            float best = maxDistance;
            bool found = false;
            foreach (var c in ActiveColliders())
            {
                if (!accept(c) || !c.WorldBox(out var min, out var max)) continue;
                if (!Enter(origin, dir, min, max, out float dist, out Vector3 normal) || dist > best) continue;
                best = dist; found = true;
                hitInfo = new RaycastHit { collider = c, distance = dist, point = origin + dir * dist, normal = normal };
            }
            return found;
        }

        private static bool Enter(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float dist, out Vector3 normal)
        {
            dist = 0; normal = Vector3.zero;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, mn = { min.x, min.y, min.z }, mx = { max.x, max.y, max.z };
            bool inside = true;
            for (int i = 0; i < 3; i++) if (oo[i] < mn[i] || oo[i] > mx[i]) inside = false;
            if (inside) return false;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < mn[i] || oo[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - oo[i]) / dd[i], t2 = (mx[i] - oo[i]) / dd[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                tExit = Math.Min(tExit, t2);
            }
            if (tEnter > tExit || tEnter < 0) return false;
            dist = tEnter;
            float sign = dd[axis] > 0 ? -1 : 1;
            normal = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            return true;
        }

        internal static GameObject Root(Component c)
        {
            var t = c.transform;
            while (t.parentField != null) t = t.parentField;
            return t.go;
        }

        /// <summary>One fixed step: rigidbodies move, then overlaps that begin send OnCollisionEnter or OnTriggerEnter.</summary>
        internal static void Step()
        {
            // Bodies only move by their velocity, and overlapping colliders are never pushed apart
            // or bounced as Unity's solver would do.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
                rb.transform.position += rb.velocity * Engine.FrameTime;

            var boxes = new List<(Collider c, Vector3 min, Vector3 max, GameObject root, Rigidbody rb)>();
            foreach (var c in ActiveColliders())
                if (c.WorldBox(out var min, out var max)) boxes.Add((c, min, max, Root(c), c.attachedRigidbody));

            var now = new HashSet<(Collider, Collider)>();
            var begun = new List<(int, int)>();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var a = boxes[i]; var b = boxes[j];
                    if (a.root == b.root || (a.rb == null && b.rb == null)) continue;
                    if (a.min.x >= b.max.x || b.min.x >= a.max.x || a.min.y >= b.max.y || b.min.y >= a.max.y || a.min.z >= b.max.z || b.min.z >= a.max.z) continue;
                    now.Add((a.c, b.c));
                    if (!_touching.Contains((a.c, b.c))) begun.Add((i, j));
                }
            _touching = now;
            // Only beginnings of contact are reported: nothing here matches Unity's
            // OnCollisionStay, OnCollisionExit, OnTriggerStay or OnTriggerExit.
            foreach (var (i, j) in begun)
            {
                var a = boxes[i]; var b = boxes[j];
                if (a.c.isDestroyed || b.c.isDestroyed) continue;
                if (a.c.isTrigger || b.c.isTrigger)
                {
                    Notify(a.c, a.rb, "OnTriggerEnter", b.c);
                    Notify(b.c, b.rb, "OnTriggerEnter", a.c);
                }
                else
                {
                    Notify(a.c, a.rb, "OnCollisionEnter", new Collision { collider = b.c, gameObject = (b.rb != null ? b.rb.gameObject : b.c.gameObject) });
                    Notify(b.c, b.rb, "OnCollisionEnter", new Collision { collider = a.c, gameObject = (a.rb != null ? a.rb.gameObject : a.c.gameObject) });
                }
            }
        }

        private static void Notify(Collider self, Rigidbody rb, string message, object arg)
        {
            Engine.SendToObject(self.gameObject, message, arg);
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }
    }
}
