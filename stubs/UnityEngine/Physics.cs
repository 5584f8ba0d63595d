// Stand-in for the Unity engine (UnityEngine): ray casts against box and sphere colliders, layers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static Dictionary<string, int> names;

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        /// <summary>Built-in layers plus the lines "N Name" of ProjectSettings/layers.txt; -1 if unknown.</summary>
        public static int NameToLayer(string layerName)
        {
            // The names are read once, on the first call, from layers.txt in the program's folder
            // and then kept. Unity takes them from the project's layer settings instead, and here
            // a file changed after that first call is not seen.
            if (names == null)
            {
                var map = new Dictionary<string, int>
                {
                    { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
                };
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "layers.txt");
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        string t = line.Trim();
                        int sp = t.IndexOf(' ');
                        if (sp > 0 && int.TryParse(t.Substring(0, sp), out int n))
                        {
                            map[t.Substring(sp + 1).Trim()] = n;
                        }
                    }
                }
                names = map;
            }
            return layerName != null && names.TryGetValue(layerName, out int layer) ? layer : -1;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        /// <summary>
        /// This is always the collider's own transform here, whereas Unity gives the transform of
        /// the attached rigidbody when the collider has one.
        /// </summary>
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>Distance along the (normalized) ray to the entry point, or false.</summary>
        internal abstract bool Intersect(Ray ray, out float distance, out Vector3 normal);

        internal Vector3 ToLocal(Vector3 p)
        {
            return transform.InverseTransformPoint(p);
        }

        internal Vector3 SafeScale()
        {
            Vector3 s = transform.lossyScale;
            return new Vector3(NonZero(s.x), NonZero(s.y), NonZero(s.z));
        }

        private static float NonZero(float f)
        {
            return Math.Abs(f) < 1e-6f ? 1e-6f : f;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = Vector3.zero;
            // The local ray keeps the world parameter t since the map is affine.
            Vector3 o = ToLocal(ray.origin);
            Vector3 d = ToLocal(ray.origin + ray.direction) - o;
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            int axis = -1;
            float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z);
                float di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
                float ci = i == 0 ? center.x : (i == 1 ? center.y : center.z);
                float hi = Math.Abs(i == 0 ? size.x : (i == 1 ? size.y : size.z)) / 2;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < ci - hi || oi > ci + hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (ci - hi - oi) / di;
                float t2 = (ci + hi - oi) / di;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                }
                if (t1 > tMin)
                {
                    tMin = t1;
                    axis = i;
                    sign = di > 0 ? -1 : 1;
                }
                tMax = Math.Min(tMax, t2);
            }
            // A ray that starts inside the box does not hit it.
            if (axis < 0 || tMin > tMax || tMin < 0)
            {
                return false;
            }
            distance = tMin;
            Vector3 s = SafeScale();
            Vector3 n = axis == 0 ? new Vector3(sign / s.x, 0, 0) : (axis == 1 ? new Vector3(0, sign / s.y, 0) : new Vector3(0, 0, sign / s.z));
            normal = (transform.rotation * n).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = Vector3.zero;
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center);
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float q = oc.sqrMagnitude - r * r;
            // A ray that starts inside the sphere does not hit it.
            if (q < 0)
            {
                return false;
            }
            float disc = b * b - q;
            if (disc < 0)
            {
                return false;
            }
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0)
            {
                return false;
            }
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>Nearest hit among enabled colliders of active scene objects on the mask's layers.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                if (c.Intersect(ray, out float d, out Vector3 n) && d <= maxDistance && d < best)
                {
                    best = d;
                    hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = c };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
