// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T>) with persistent listeners, the
// ones a scene sets in the Inspector, and the editor's UnityEventTools that adds them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener stored with the scene: a target object and a method name.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal void AddPersistent(Object target, string methodName) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        /// <summary>Calls each persistent listener whose target still exists, with the argument when its method takes one.</summary>
        protected void InvokePersistent(object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                if (call.target == null) continue;
                var method = StandIn.FindMethod(call.target.GetType(), call.methodName, args.Length)
                    ?? StandIn.FindMethod(call.target.GetType(), call.methodName, 0);
                method.Invoke(call.target, method.GetParameters().Length == 0 ? null : args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] private readonly List<UnityAction> m_calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_calls.Add(call);

        /// <summary>Removes the listeners added from code; persistent ones stay.</summary>
        public void RemoveAllListeners() => m_calls.Clear();

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var call in m_calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] private readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_calls.Add(call);

        /// <summary>Removes the listeners added from code; persistent ones stay.</summary>
        public void RemoveAllListeners() => m_calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var call in m_calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    /// <summary>Host: what the editor does when a listener is wired in the Inspector.</summary>
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) =>
            unityEvent.AddPersistent((UnityEngine.Object)call.Target, call.Method.Name);
    }
}
