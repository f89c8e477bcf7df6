// Plain stand-in for the Unity engine: rigidbodies and axis-aligned box colliders, stepped by the frame loop.
namespace UnityEngine
{
    /// <summary>
    /// A body meeting a box that has no Rigidbody is pushed out and stopped along the contact axis.
    /// Two overlapping rigidbodies are never pushed apart here, unlike Unity, which separates them.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        /// <summary>Mass 1: the force changes the velocity over one physics step.</summary>
        public void AddForce(Vector3 force) => velocity += force * Time.fixedDeltaTime;
    }

    /// <summary>Makes its object solid: a box at its position, of size localScale.</summary>
    public class BoxCollider : Component { }

    public class ContactPoint
    {
        public Vector3 normal;
    }

    public class Collision
    {
        public GameObject gameObject;
        public ContactPoint[] contacts;
    }

    public struct RaycastHit
    {
        public Vector3 normal;
    }

    public static class Physics
    {
        static HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();

        static (Vector3 min, Vector3 max) Box(GameObject g)
        {
            // The box ignores the object's rotation and always stays axis-aligned, unlike a Unity
            // BoxCollider, which turns with its transform.
            Vector3 half = g.transform.localScale / 2;
            return (g.transform.position - half, g.transform.position + half);
        }

        internal static void Step(float dt)
        {
            List<GameObject> solid = Engine.Active().Where(g => g.GetComponent<BoxCollider>() != null).ToList();
            foreach (Rigidbody rb in Engine.Active().Select(g => g.GetComponent<Rigidbody>()).Where(rb => rb != null))
            {
                // Gravity is fixed at 9.81 downward, unlike Unity, which reads the settable
                // Physics.gravity (that value by default).
                if (rb.useGravity) rb.velocity.y -= 9.81f * dt;
                rb.position += rb.velocity * dt;
            }

            var now = new HashSet<(GameObject, GameObject)>();
            var messages = new List<(GameObject, GameObject, Vector3)>();
            foreach (GameObject a in solid)
            {
                Rigidbody rb = a.GetComponent<Rigidbody>();
                if (rb == null) continue;
                foreach (GameObject b in solid)
                {
                    var pair = a.id < b.id ? (a, b) : (b, a);
                    if (a == b || now.Contains(pair)) continue;
                    var (amin, amax) = Box(a);
                    var (bmin, bmax) = Box(b);
                    int axis = -1;
                    float least = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float overlap = MathF.Min(amax[i], bmax[i]) - MathF.Max(amin[i], bmin[i]);
                        if (overlap < -1e-4f) { axis = -1; break; }
                        if (overlap < least) { least = overlap; axis = i; }
                    }
                    if (axis < 0) continue;

                    Vector3 normal = Vector3.zero;
                    normal[axis] = a.transform.position[axis] >= b.transform.position[axis] ? 1 : -1;
                    if (b.GetComponent<Rigidbody>() == null)
                    {
                        a.transform.position += normal * MathF.Max(least, 0);
                        if (rb.velocity[axis] * normal[axis] < 0) rb.velocity[axis] = 0;
                    }
                    now.Add(pair);
                    if (!touching.Contains(pair))
                    {
                        messages.Add((a, b, normal));
                        messages.Add((b, a, -normal));
                    }
                }
            }
            touching = now;
            foreach (var (receiver, other, normal) in messages)
            {
                var collision = new Collision { gameObject = other, contacts = new[] { new ContactPoint { normal = normal } } };
                foreach (MonoBehaviour m in receiver.components.OfType<MonoBehaviour>().Where(m => m.state == 2).ToList())
                    Engine.Send(m, "OnCollisionEnter", collision);
            }
        }

        /// <summary>The nearest box that the ray enters within maxDistance; boxes holding the origin don't count.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            direction = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            foreach (GameObject g in Engine.Active().Where(g => g.GetComponent<BoxCollider>() != null))
            {
                var (min, max) = Box(g);
                float enter = float.MinValue, exit = float.MaxValue;
                int axis = 0;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    if (MathF.Abs(direction[i]) < 1e-8f)
                    {
                        if (origin[i] < min[i] || origin[i] > max[i]) exit = float.MinValue;
                        continue;
                    }
                    float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                    if (MathF.Min(t1, t2) > enter) { enter = MathF.Min(t1, t2); axis = i; }
                    exit = MathF.Min(exit, MathF.Max(t1, t2));
                }
                if (enter > exit || enter < 0 || enter > nearest) continue;
                nearest = enter;
                found = true;
                hitInfo.normal = Vector3.zero;
                hitInfo.normal[axis] = direction[axis] > 0 ? -1 : 1;
            }
            return found;
        }
    }
}
