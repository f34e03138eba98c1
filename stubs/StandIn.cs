// The host side of the Unity stand-in: the scene's objects, scene loading, the frame loop that sends
// the scripts' messages, coroutines, Invoke, Destroy, and the serializer behind AddComponent and
// Instantiate. Unity's engine does this part; the example and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class StandIn
    {
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const float TimeEpsilon = 1e-4f;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float at)> s_invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object obj, float at)> s_destroys = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        private static int s_loading;

        // ---- Host calls ----

        /// <summary>Empties the scene and the stand-in's own static state.</summary>
        public static void Reset()
        {
            ClearScene();
            s_scenes.Clear();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.Reset();
            Gizmos.Lines.Clear();
            Debug.Lines.Clear();
            Application.targetFrameRate = -1;
        }

        /// <summary>A prefab: an object kept out of the scene, copied into it by Instantiate.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.m_isAsset = true;
            return go;
        }

        /// <summary>Sets a field by name, private ones too, as the Inspector does.</summary>
        public static T Set<T>(T target, string field, object value)
        {
            FindField(target.GetType(), field).SetValue(target, value);
            return target;
        }

        /// <summary>Reads a field by name, private ones too, as the Inspector shows it.</summary>
        public static object Get(object target, string field) => FindField(target.GetType(), field).GetValue(target);

        /// <summary>Registers the builder that SceneManager.LoadScene runs for that name.</summary>
        public static void AddScene(string name, Action build) => s_scenes[name] = build;

        /// <summary>Builds a scene: Awake and OnValidate wait until every object and field is set, as on a scene load.</summary>
        public static void Load(Action build)
        {
            s_loading++;
            try
            {
                build();
            }
            finally
            {
                s_loading--;
            }
            foreach (var go in s_objects.ToArray())
            {
                if (go.transform.parent == null) WakeTree(go);
            }
        }

        public static void LoadScene(string name)
        {
            ClearScene();
            Load(s_scenes[name]);
        }

        /// <summary>The active objects of the scene, in the order they were made.</summary>
        public static GameObject[] Objects => s_objects.Where(x => x.InScene && x.activeInHierarchy).ToArray();

        /// <summary>One frame with the given delta time.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (mb.m_awoken && !mb.m_started && IsLive(mb))
                {
                    mb.m_started = true;
                    Send(mb, "Start");
                }
            }
            // FixedUpdate runs once in each Step, with the frame's delta time, unlike Unity, which
            // runs it on a fixed timestep, zero or more times per frame.
            SendAll("FixedUpdate");
            Physics.CheckTriggers();
            SendAll("Update");
            foreach (var agent in Live<AI.NavMeshAgent>()) agent.Move(deltaTime);
            foreach (var director in Live<Playables.PlayableDirector>()) director.Advance(deltaTime);
            RunCoroutines();
            RunInvokes();
            DG.Tweening.DOTween.Advance(deltaTime);
            SendAll("LateUpdate");
            RunDestroys();
            Input.EndFrame();
        }

        // ---- Messages ----

        internal static List<T> Live<T>() where T : Behaviour
        {
            var list = new List<T>();
            foreach (var go in s_objects.ToArray())
            {
                if (!go.InScene || !go.activeInHierarchy) continue;
                foreach (var c in go.m_components)
                {
                    if (c is T t && t.enabled && !t.m_destroyed) list.Add(t);
                }
            }
            return list;
        }

        private static bool IsLive(Behaviour b) => b.isActiveAndEnabled && b.gameObject.InScene;

        private static void SendAll(string message)
        {
            foreach (var mb in Live<MonoBehaviour>())
            {
                if (mb.m_started && IsLive(mb)) Send(mb, message);
            }
        }

        /// <summary>Calls a message found by name up the class chain, private ones too; the most derived wins.</summary>
        internal static void Send(Component target, string message, params object[] args)
        {
            var method = FindMethod(target.GetType(), message, args.Length);
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            if (s_methods.TryGetValue((type, name, argCount), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(AllInstance).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            }
            return s_methods[(type, name, argCount)] = found;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, AllInstance);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        // ---- Objects ----

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static void Created(Component c)
        {
            if (s_loading == 0 && c.gameObject.InScene && c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void WakeTree(GameObject go)
        {
            if (s_loading > 0 || !go.InScene || !go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToArray()) Wake(c);
            foreach (var child in go.transform.Children.ToArray()) WakeTree(child.gameObject);
        }

        private static void Wake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.m_awoken && !mb.m_destroyed)
            {
                mb.m_awoken = true;
                // OnValidate is sent on every wake here, in play too, whereas Unity calls it only
                // in the Editor, when a script loads or an Inspector value changes.
                Send(mb, "OnValidate");
                Send(mb, "Awake");
            }
        }

        internal static T[] Find<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var go in s_objects)
            {
                if (!go.InScene || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.m_components)
                {
                    if (c is T t && !c.m_destroyed) list.Add(t);
                }
            }
            return list.ToArray();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null) return;
            s_destroys.Add((obj, Time.time + t));
        }

        private static void RunDestroys()
        {
            foreach (var d in s_destroys.ToArray())
            {
                if (d.at > Time.time + TimeEpsilon) continue;
                s_destroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        /// <summary>
        /// No OnDisable or OnDestroy message reaches the destroyed components here, unlike Unity,
        /// which sends both.
        /// </summary>
        private static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.Children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_components) c.m_destroyed = true;
                go.transform.parent?.Children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Component c)
            {
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        private static void ClearScene()
        {
            foreach (var go in s_objects.ToArray())
            {
                if (go.InScene && go.transform.parent == null) DestroyNow(go);
            }
            s_objects.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            Physics.ClearTriggers();
            DG.Tweening.DOTween.Clear();
        }

        // ---- Coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine };
            if (Advance(c)) s_coroutines.Add(c);
            return c;
        }

        /// <summary>Runs the routine to its next yield; false once it has ended.</summary>
        private static bool Advance(Coroutine c)
        {
            try
            {
                if (!c.m_routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            c.m_frame = Time.frameCount;
            // Only WaitForSeconds delays; any other yielded value, a nested coroutine or
            // WaitForEndOfFrame included, resumes on the next frame, whereas Unity waits for a
            // yielded coroutine to finish.
            c.m_resumeAt = c.m_routine.Current is WaitForSeconds w ? Time.time + w.m_seconds : 0f;
            return true;
        }

        private static void RunCoroutines()
        {
            foreach (var c in s_coroutines.ToArray())
            {
                if (c.m_owner == null || !c.m_owner.gameObject.activeInHierarchy)
                {
                    s_coroutines.Remove(c);
                    continue;
                }
                if (c.m_frame == Time.frameCount || c.m_resumeAt > Time.time + TimeEpsilon) continue;
                if (!Advance(c)) s_coroutines.Remove(c);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) => s_invokes.Add((owner, method, Time.time + delay));

        private static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.at > Time.time + TimeEpsilon) continue;
                s_invokes.Remove(i);
                if (i.owner != null) Send(i.owner, i.method);
            }
        }

        // ---- Serializer ----

        /// <summary>Public fields and [SerializeField] ones whose type Unity serializes, base class first.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (s_fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.InsertRange(0, t.GetFields(AllInstance).Where(f =>
                    !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    && IsSerializable(f.FieldType)));
            }
            return s_fields[type] = list.ToArray();
        }

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
                && !(t.Namespace ?? "").StartsWith("System");
        }

        /// <summary>As Unity's serializer does for a new component: no serialized field stays null.</summary>
        internal static void FillNulls(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsClass)
                {
                    var value = Activator.CreateInstance(t, true);
                    FillNulls(value);
                    f.SetValue(target, value);
                }
            }
        }

        internal static GameObject Clone(GameObject original, Transform parent, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, parent, map);
            copy.name = original.name + "(Clone)";
            if (parent == null)
            {
                copy.transform.localPosition = position;
                copy.transform.localRotation = rotation;
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            }
            WakeTree(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, parent);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.SetActiveQuiet(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var c in original.m_components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in original.transform.Children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                    return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && type.Namespace == "UnityEngine")) return value;
            // A struct is copied by boxing; a [Serializable] class gets a new instance.
            var copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
