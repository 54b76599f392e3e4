// Stand-in of the Unity engine (not the engine): box colliders, ray casts and overlap tests,
// layers, and a plain perspective camera.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        [SerializeField] bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        internal abstract bool Intersect(Ray ray, out float distance);
        internal abstract bool Overlaps(Vector3 center, Vector3 halfExtents, Quaternion orientation);
    }

    /// <summary>An oriented box: center and size in the object's own axes.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 WorldCenter => transform.position + transform.rotation * center;
        Vector3[] Axes(Quaternion r) => new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };

        public override Bounds bounds
        {
            get
            {
                Vector3[] a = Axes(transform.rotation);
                Vector3 h = size * 0.5f;
                var e = new Vector3(
                    Mathf.Abs(a[0].x) * h.x + Mathf.Abs(a[1].x) * h.y + Mathf.Abs(a[2].x) * h.z,
                    Mathf.Abs(a[0].y) * h.x + Mathf.Abs(a[1].y) * h.y + Mathf.Abs(a[2].y) * h.z,
                    Mathf.Abs(a[0].z) * h.x + Mathf.Abs(a[1].z) * h.y + Mathf.Abs(a[2].z) * h.z);
                return new Bounds(WorldCenter, e * 2f);
            }
        }

        // Slab test in the box's own frame. A ray that starts inside the box does not hit it.
        internal override bool Intersect(Ray ray, out float distance)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 o = inv * (ray.origin - WorldCenter), d = inv * ray.direction, h = size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0f;
        }

        // Separating axis test of two oriented boxes.
        internal override bool Overlaps(Vector3 center, Vector3 halfExtents, Quaternion orientation)
        {
            Vector3[] a = Axes(transform.rotation), b = Axes(orientation);
            Vector3 ha = size * 0.5f, d = center - WorldCenter;
            var axes = a.Concat(b).Concat(a.SelectMany(u => b.Select(v => Vector3.Cross(u, v))));
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-10f) continue;
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += Mathf.Abs(Vector3.Dot(a[i], axis)) * ha[i];
                    rb += Mathf.Abs(Vector3.Dot(b[i], axis)) * halfExtents[i];
                }
                if (Mathf.Abs(Vector3.Dot(d, axis)) > ra + rb) return false;
            }
            return true;
        }
    }

    public static class Physics
    {
        public static bool queriesHitTriggers = true;

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide
                || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (var go in Host.objects.ToArray())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (var c in go.components)
                        if (c is Collider col && !col.destroyed && col.enabled && (triggers || !col.isTrigger))
                            yield return col;
        }

        /// <summary>
        /// A default mask of -1 takes every layer, the Ignore Raycast layer among them, here and in
        /// Raycast and OverlapBox, unlike Unity, whose default mask leaves that layer out.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = -1,
                                              QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (c.Intersect(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) });
            return hits.ToArray();
        }

        /// <summary>The nearest hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -1,
                                   QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = -1,
                                            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction).Where(c => c.Overlaps(center, halfExtents, orientation)).ToArray();
    }

    /// <summary>A plain perspective camera looking along its forward axis.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Host.objects)
                    if (go.activeInHierarchy && go.tag == "MainCamera")
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled) return cam;
                    }
                return null;
            }
        }

        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        static float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3((2f * position.x / Screen.width - 1f) * TanHalf * Aspect,
                                    (2f * position.y / Screen.height - 1f) * TanHalf, 1f);
            // The ray starts at the camera's own position in this stub, unlike Unity, which starts
            // it on the near clip plane.
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((l.x / l.z / (TanHalf * Aspect) + 1f) * 0.5f * Screen.width,
                               (l.y / l.z / TanHalf + 1f) * 0.5f * Screen.height, l.z);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is fixed at 1920 by 1080 pixels here, unlike Unity, which reports the real
        /// display or window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
