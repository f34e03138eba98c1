// Stand-in for Unity's UnityEngine core: Object, GameObject, Component, MonoBehaviour, Transform,
// Time, Debug, Application and the script attributes. Written from what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }

        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.m_destroyed;
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Both overloads cast the original to GameObject, so any other Object, such as a
            // component, throws InvalidCastException in this stub. Unity instead clones the
            // component's whole object and returns the copied component.
            var go = (GameObject)(Object)original;
            return (T)(Object)StandIn.Clone(go, parent, go.transform.localPosition, go.transform.localRotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)(Object)StandIn.Clone((GameObject)(Object)original, null, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            StandIn.ScheduleDestroy(obj, t);
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return StandIn.Find<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return StandIn.Find<T>(false);
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_isAsset;
        private bool m_active = true;
        private readonly Transform m_transform;

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, whose tag setter throws for
        /// a tag not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, null)
        {
        }

        /// <summary>Host: a new object made directly under a parent (so a prefab's children stay out of the scene).</summary>
        public GameObject(string name, Transform parent)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            if (parent != null)
            {
                m_transform.SetParent(parent, false);
            }
            StandIn.Register(this);
        }

        public Transform transform => m_destroyed ? throw new MissingReferenceException($"{name} has been destroyed") : m_transform;
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy);
        internal bool InScene => !m_destroyed && !m_transform.root.gameObject.m_isAsset;

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            StandIn.FillNulls(c);
            Attach(c);
            StandIn.Created(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
            {
                if (c is T t && !c.m_destroyed) return t;
            }
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in m_components)
            {
                if (c is T t && !c.m_destroyed) list.Add(t);
            }
            return list.ToArray();
        }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            // Turning an object off only clears the flag in this stub, while Unity also calls
            // OnDisable on its enabled scripts.
            if (value) StandIn.WakeTree(this);
        }

        internal void SetActiveQuiet(bool value) => m_active = value;
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        /// <summary>
        /// Only the getter is overridden, so setting a component's name writes the base field and
        /// leaves the GameObject's name unchanged. In Unity, setting it renames the GameObject.
        /// </summary>
        public override string name => m_gameObject.name;
        public string tag => m_gameObject.tag;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool CompareTag(string t) => m_gameObject.tag == t;
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        /// <summary>
        /// Read-only in this stub, unlike Unity, where scripts can set enabled and doing so calls
        /// OnEnable or OnDisable.
        /// </summary>
        public bool enabled => m_Enabled;
        public bool isActiveAndEnabled => m_Enabled && !m_destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) => StandIn.StartCoroutine(this, routine);

        public void Invoke(string methodName, float time) => StandIn.Invoke(this, methodName, time);

        public static void print(object message) => Debug.Log(message);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal float m_resumeAt;
        internal int m_frame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public class Transform : Component
    {
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;
        private Transform m_parent;
        private readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public int childCount => m_children.Count;
        public Transform root => m_parent == null ? this : m_parent.root;

        public Transform parent
        {
            get => m_parent;
            set => SetParent(value, true);
        }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                // The map is affine, so the images of the origin and the three axes give its columns.
                var o = InverseTransformPoint(Vector3.zero);
                var m = new Matrix4x4();
                m.SetColumn(0, InverseTransformPoint(Vector3.right) - o, 0f);
                m.SetColumn(1, InverseTransformPoint(Vector3.up) - o, 0f);
                m.SetColumn(2, InverseTransformPoint(Vector3.forward) - o, 0f);
                m.SetColumn(3, o, 1f);
                return m;
            }
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(Inv(s.x) * v.x, Inv(s.y) * v.y, Inv(s.z) * v.z);
        }

        private static float Inv(float f) => f == 0f ? 0f : 1f / f;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            m_parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
                m_localScale = new Vector3(scale.x * Inv(ps.x), scale.y * Inv(ps.y), scale.z * Inv(ps.z));
            }
        }

        public Transform GetChild(int index) => m_children[index];

        internal List<Transform> Children => m_children;

        public void Rotate(Vector3 eulers) => m_localRotation = m_localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

        public void Rotate(Vector3 axis, float angle) => m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class Debug
    {
        /// <summary>Host: every line the stand-in printed (logs, warnings, errors, sounds), in order.</summary>
        public static readonly List<string> Lines = new List<string>();

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception e) =>
            Write($"Exception: {e.GetType().Name}: {e.Message} {e.StackTrace?.Split('\n')[0].Trim()}");

        internal static void Write(string line)
        {
            Lines.Add(line);
            Console.WriteLine(line);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
