// Stand-in for Unity's physics (UnityEngine): axis-aligned box colliders, raycasts and a rigidbody
// with mass 1 and no built-in gravity, pushed out of static boxes. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public class Collider : Component { }

    // Centred on its transform; size in world units.
    public class BoxCollider : Collider
    {
        /// <summary>
        /// Not scaled or rotated by the transform and with no centre offset, unlike Unity's
        /// BoxCollider.
        /// </summary>
        public Vector3 size = Vector3.one;
        internal Vector3 Min => transform.position - size / 2;
        internal Vector3 Max => transform.position + size / 2;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float drag;

        // Mass 1: a force is an acceleration and an impulse a velocity change.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            velocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? force : force * Time.fixedDeltaTime;
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        // The nearest active box on the mask's layers; a box that the ray starts inside is skipped.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            hitInfo.distance = float.MaxValue;
            Vector3 d = direction.normalized;
            foreach (var box in Boxes()) {
                if ((layerMask & (1 << box.gameObject.layer)) == 0) continue;
                Vector3 min = box.Min, max = box.Max, normal = default;
                float enter = float.MinValue, exit = float.MaxValue;
                for (int i = 0; i < 3 && enter <= exit; i++) {
                    if (Mathf.Abs(d[i]) < 1e-7f) {
                        if (origin[i] <= min[i] || origin[i] >= max[i]) exit = float.MinValue;
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / d[i], t2 = (max[i] - origin[i]) / d[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter) { enter = t1; normal = default; normal[i] = d[i] > 0 ? -1 : 1; }
                    if (t2 < exit) exit = t2;
                }
                if (enter > exit || enter < 0 || enter > maxDistance || enter >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = origin + d * enter, normal = normal, distance = enter, collider = box };
            }
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Only BoxColliders are found, whereas Unity's queries and contacts cover every collider
        /// shape.
        /// </summary>
        static IEnumerable<BoxCollider> Boxes() {
            foreach (var o in Engine.objects)
                if (o.activeInHierarchy && o.GetComponent<BoxCollider>() is BoxCollider box) yield return box;
        }

        // After each FixedUpdate pass: drag, then position, then out of every box with no body.
        internal static void Step() {
            float dt = Time.fixedDeltaTime;
            foreach (var o in Engine.objects.ToList()) {
                var rb = o.GetComponent<Rigidbody>();
                if (!o.activeInHierarchy || rb == null) continue;
                rb.velocity *= 1 / (1 + rb.drag * dt);
                o.transform.position += rb.velocity * dt;
                var box = o.GetComponent<BoxCollider>();
                if (box == null) continue;
                foreach (var wall in Boxes()) {
                    // Two boxes that both have a Rigidbody are never pushed apart, unlike Unity,
                    // where such bodies collide.
                    if (wall.GetComponent<Rigidbody>() != null) continue;
                    int axis = -1;
                    float depth = float.MaxValue;
                    for (int i = 0; i < 3; i++) {
                        float overlap = Mathf.Min(box.Max[i], wall.Max[i]) - Mathf.Max(box.Min[i], wall.Min[i]);
                        if (overlap <= 0) { axis = -1; break; }
                        if (overlap < depth) { depth = overlap; axis = i; }
                    }
                    if (axis < 0) continue;
                    float side = box.transform.position[axis] > wall.transform.position[axis] ? 1 : -1;
                    Vector3 push = default, v = rb.velocity;
                    push[axis] = depth * side;
                    box.transform.position += push;
                    if (v[axis] * side < 0) { v[axis] = 0; rb.velocity = v; }
                }
            }
        }
    }
}
