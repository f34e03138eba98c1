// Stand-in for Unity's physics queries (no simulation): colliders, rigidbodies, overlap and ray
// queries over the scene's active colliders, trigger enter messages, a 2D point query, and the AI
// navigation module's agent walking straight over open ground.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public abstract class Collider : Behaviour
    {
        /// <summary>Host: a trigger sends OnTriggerEnter to what begins to overlap it.</summary>
        public bool isTrigger;
        public Vector3 center;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal Vector3 WorldCenter => transform.TransformPoint(center);

        internal abstract Vector3 ClosestPoint(Vector3 p);

        /// <summary>Distance along the ray to where it enters the shape; negative when it misses or starts inside.</summary>
        internal abstract float Enter(Ray ray);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            var c = WorldCenter;
            var d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }

        internal override float Enter(Ray ray)
        {
            var m = ray.origin - WorldCenter;
            var b = Vector3.Dot(m, ray.direction);
            var c = m.sqrMagnitude - WorldRadius * WorldRadius;
            var disc = b * b - c;
            if (c <= 0f || disc < 0f) return -1f;
            return -b - (float)Math.Sqrt(disc);
        }
    }

    /// <summary>Axis-aligned: the object's rotation is not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        private void Bounds(out Vector3 min, out Vector3 max)
        {
            var half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            min = WorldCenter - half;
            max = WorldCenter + half;
        }

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Bounds(out var min, out var max);
            return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
        }

        internal override float Enter(Ray ray)
        {
            Bounds(out var min, out var max);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (var i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return -1f;
                    continue;
                }
                var t1 = (lo[i] - o[i]) / d[i];
                var t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far && near > 0f ? near : -1f;
        }
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        private static bool Overlaps(Collider a, Collider b)
        {
            if (a is SphereCollider s) return (b.ClosestPoint(s.WorldCenter) - s.WorldCenter).magnitude <= s.WorldRadius;
            if (b is SphereCollider) return Overlaps(b, a);
            // Two boxes: the closest point of one to the other's centre lies in both.
            return b.ClosestPoint(a.ClosestPoint(b.WorldCenter)) == a.ClosestPoint(b.WorldCenter);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return StandIn.Live<Collider>().Where(c => (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in StandIn.Live<Collider>())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var t = c.Enter(ray);
                if (t < 0f || t > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(t), distance = t });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Sends OnTriggerEnter to both objects when a trigger and another collider begin to overlap.</summary>
        internal static void CheckTriggers()
        {
            var colliders = StandIn.Live<Collider>();
            var now = new HashSet<(Collider, Collider)>();
            // Only OnTriggerEnter is sent here, never OnTriggerStay or OnTriggerExit, and neither
            // collider needs a Rigidbody, unlike Unity, which sends all three messages and only
            // when one of the pair has a Rigidbody.
            foreach (var trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (var other in colliders)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject || !Overlaps(trigger, other)) continue;
                    var pair = trigger.GetHashCode() < other.GetHashCode() ? (trigger, other) : (other, trigger);
                    if (!now.Add(pair) || s_touching.Contains(pair)) continue;
                    foreach (var mb in trigger.gameObject.GetComponents<MonoBehaviour>()) StandIn.Send(mb, "OnTriggerEnter", other);
                    foreach (var mb in other.gameObject.GetComponents<MonoBehaviour>()) StandIn.Send(mb, "OnTriggerEnter", trigger);
                }
            }
            s_touching.Clear();
            s_touching.UnionWith(now);
        }

        internal static void ClearTriggers() => s_touching.Clear();
    }

    public abstract class Collider2D : Behaviour
    {
        internal abstract bool OverlapPoint(Vector2 point);
    }

    /// <summary>Host: the 2D shape; axis-aligned on the XY plane.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;

        internal override bool OverlapPoint(Vector2 point)
        {
            var s = transform.lossyScale;
            var c = (Vector2)transform.position + offset;
            return Math.Abs(point.x - c.x) <= Math.Abs(size.x * s.x) * 0.5f && Math.Abs(point.y - c.y) <= Math.Abs(size.y * s.y) * 0.5f;
        }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return StandIn.Live<Collider2D>().Where(c => c.OverlapPoint(point)).ToArray();
        }
    }
}

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathInvalid }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    /// <summary>Open ground: every point can be reached in a straight line.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public float radius = 0.5f;
    }

    public class NavMeshAgent : Behaviour
    {
        /// <summary>Host: units a second.</summary>
        public float speed = 3.5f;

        private Vector3 m_destination;
        private bool m_hasDestination;

        public bool isStopped { get; set; }
        public Vector3 velocity { get; private set; }

        /// <summary>
        /// Set only here; Unity's destination can also be read.
        /// </summary>
        public Vector3 destination
        {
            set
            {
                m_destination = value;
                m_hasDestination = true;
            }
        }

        /// <summary>Walks straight toward the destination, stopping on it.</summary>
        internal void Move(float deltaTime)
        {
            velocity = Vector3.zero;
            if (isStopped || !m_hasDestination) return;
            var delta = m_destination - transform.position;
            var distance = delta.magnitude;
            if (distance < 1e-4f) return;
            var step = speed * deltaTime;
            // Velocity jumps straight to full speed and the agent lands exactly on the point,
            // unlike Unity's agent, which accelerates, turns at its angular speed, steers round
            // obstacles and halts at its stopping distance.
            velocity = delta / distance * speed;
            transform.position = step >= distance ? m_destination : transform.position + delta / distance * step;
        }
    }
}
