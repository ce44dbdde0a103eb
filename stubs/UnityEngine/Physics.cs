// Stand-in for Unity's physics queries: Ray, RaycastHit, Collider, BoxCollider, LayerMask and
// Physics.Raycast. No physics engine: a ray (from an orthographic camera) hits the plane z = 0, at
// the active collider on a layer in the mask whose box holds that point in x and y.
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Component
    {
        public bool enabled = true;

        // The world box of the collider: its centre and half sizes.
        internal virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        internal override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;
        }

        public Vector3 size { get { return extents * 2f; } }
    }

    public struct LayerMask
    {
        // The project's 32 layer names: Unity's built-in ones; the host may name the user layers.
        public static readonly string[] layerNames =
            new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int mask) { return new LayerMask { value = mask }; }

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(layerNames, layerName); }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            if (Mathf.Abs(ray.direction.z) < 1e-6f) return false;
            float distance = -ray.origin.z / ray.direction.z;
            if (distance < 0 || distance > maxDistance) return false;
            Vector3 point = ray.GetPoint(distance);
            Collider hit = Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Holds(c.bounds, point))
                .OrderBy(c => Along(ray, c.bounds.center)).FirstOrDefault();
            if (hit == null) return false;
            hitInfo = new RaycastHit { point = point, distance = distance, collider = hit };
            return true;
        }

        // How far along the ray a point lies (the nearest collider is hit).
        private static float Along(Ray ray, Vector3 p)
        {
            Vector3 d = p - ray.origin;
            return d.x * ray.direction.x + d.y * ray.direction.y + d.z * ray.direction.z;
        }

        private static bool Holds(Bounds b, Vector3 p)
        {
            return Mathf.Abs(p.x - b.center.x) <= b.extents.x && Mathf.Abs(p.y - b.center.y) <= b.extents.y;
        }
    }
}
