// Stand-in for the physics of the Unity engine (UnityEngine): not Unity's code. Plain: gravity,
// character controllers on the ground plane y = 0, rigidbodies, colliders as bounds with trigger
// and collision messages, and Linecast by layer.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity => new Vector3(0, -9.81f, 0);
        internal static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();

        static float Axis(Vector3 v, int k) => k == 0 ? v.x : k == 1 ? v.y : v.z;

        /// <summary>Hits the nearest bounds of a collider on a layer of the mask between start and end.</summary>
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (Collider c in PlayerLoop.Live().OfType<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                float t0 = 0, t1 = 1;
                for (int k = 0; k < 3 && t0 <= t1; k++)
                {
                    float s = Axis(start, k), d = Axis(end, k) - s, lo = Axis(b.min, k), hi = Axis(b.max, k);
                    if (System.Math.Abs(d) < 1e-8f)
                    {
                        if (s < lo || s > hi) t0 = 2;
                        continue;
                    }
                    float ta = (lo - s) / d, tb = (hi - s) / d;
                    t0 = Mathf.Max(t0, Mathf.Min(ta, tb));
                    t1 = Mathf.Min(t1, Mathf.Max(ta, tb));
                }
                if (t0 <= t1 && t0 < best)
                {
                    best = t0;
                    hitInfo.point = start + (end - start) * t0;
                }
            }
            return best <= 1;
        }

        internal static void Step(List<Component> live)
        {
            foreach (Rigidbody rb in live.OfType<Rigidbody>())
            {
                rb.velocity += gravity * Time.deltaTime;
                rb.transform.position += rb.velocity * Time.deltaTime;
            }
            Collider[] colliders = live.OfType<Collider>().ToArray();
            var now = new List<(Collider, Collider)>();
            for (int i = 0; i < colliders.Length; i++)
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (a.gameObject == b.gameObject || !a.bounds.Intersects(b.bounds)) continue;
                    now.Add((a, b));
                    if (!contacts.Contains((a, b))) Contact(a, b);
                }
            contacts.Clear();
            contacts.UnionWith(now);
        }

        /// <summary>A new overlap: triggers when either is a trigger, else a collision when either has a Rigidbody.</summary>
        static void Contact(Collider a, Collider b)
        {
            if (a.isTrigger || b.isTrigger)
            {
                PlayerLoop.SendAll(a.gameObject, "OnTriggerEnter", b);
                PlayerLoop.SendAll(b.gameObject, "OnTriggerEnter", a);
            }
            else if (a.GetComponent<Rigidbody>() != null || b.GetComponent<Rigidbody>() != null)
            {
                PlayerLoop.SendAll(a.gameObject, "OnCollisionEnter", new Collision { gameObject = b.gameObject });
                PlayerLoop.SendAll(b.gameObject, "OnCollisionEnter", new Collision { gameObject = a.gameObject });
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public static class LayerMask
    {
        /// <summary>Layer names by number, as the project's settings give them.</summary>
        public static readonly string[] layerNames =
            new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }.Concat(Enumerable.Repeat("", 26)).ToArray();

        public static int NameToLayer(string layerName) => System.Array.IndexOf(layerNames, layerName);

        public static int GetMask(params string[] layers) =>
            layers.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public abstract Bounds bounds { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position, Vector3.Scale(size, transform.localScale));
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public override Bounds bounds => new Bounds(transform.position, Vector3.one * radius * 2);
    }

    public class CharacterController : Collider
    {
        public float radius = 0.5f;
        public float height = 2.0f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public override Bounds bounds => new Bounds(transform.position, new Vector3(radius * 2, height, radius * 2));

        /// <summary>Moves the transform; the ground plane y = 0 stops it.</summary>
        public void Move(Vector3 motion)
        {
            Vector3 from = transform.position, to = from + motion;
            isGrounded = to.y <= 0;
            if (isGrounded) to.y = 0;
            transform.position = to;
            velocity = (to - from) / Time.deltaTime;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }
}
