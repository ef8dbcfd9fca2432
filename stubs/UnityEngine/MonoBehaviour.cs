// Stand-in for the engine's UnityEngine.MonoBehaviour (coroutines) and for the engine's message
// dispatch: script methods called by name through reflection (public or not, found up the class
// chain) -- Awake, OnEnable, OnDisable, OnDestroy when the active state changes, and
// SendMessage / BroadcastMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        // OnEnable has been sent and OnDisable not yet: the script is enabled on an active object.
        internal bool m_EnabledNotified;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal override void OnEnabledChanged()
        {
            if (!m_Awoken || m_Destroyed || !m_GameObject.activeInHierarchy)
                return;
            if (enabled && !m_EnabledNotified)
            {
                m_EnabledNotified = true;
                Messages.Call(this, "OnEnable");
            }
            else if (!enabled && m_EnabledNotified)
            {
                m_EnabledNotified = false;
                Messages.Call(this, "OnDisable");
            }
        }

        // Runs the routine at once up to its first yield; the frame loop resumes it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            m_Coroutines.Add(c);
            EngineHost.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray())
                c.Stop();
        }
    }

    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        // Every method of that name with 0 or 1 parameter, most derived class first.
        static MethodInfo[] Candidates(Type type, string name)
        {
            Dictionary<string, MethodInfo[]> byName;
            if (!s_Methods.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo[]>();
                s_Methods[type] = byName;
            }
            MethodInfo[] found;
            if (!byName.TryGetValue(name, out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
                            list.Add(m);
                    }
                }
                found = list.ToArray();
                byName[name] = found;
            }
            return found;
        }

        internal static MethodInfo FindMethod(Type type, string name, object value, bool hasValue)
        {
            MethodInfo noArgs = null;
            foreach (MethodInfo m in Candidates(type, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    if (noArgs == null)
                        noArgs = m;
                }
                else if (hasValue)
                {
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType : pt.IsInstanceOfType(value))
                        return m;
                }
            }
            return noArgs;
        }

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_NoArgs = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        static MethodInfo FindNoArgs(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_NoArgs.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_NoArgs[type] = byName;
            }
            MethodInfo found;
            if (!byName.TryGetValue(name, out found))
            {
                foreach (MethodInfo m in Candidates(type, name))
                {
                    if (m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
                byName[name] = found;
            }
            return found;
        }

        // Calls a message without argument; false when the script has no such method.
        internal static bool Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindNoArgs(mb.GetType(), name);
            if (m == null)
                return false;
            Invoke(mb, m, null);
            return true;
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            object result;
            try
            {
                result = m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            if (routine != null)
                mb.StartCoroutine(routine);
        }

        // The engine logs an exception thrown by a script and carries on with the next one.
        internal static void Report(Exception e)
        {
            // The exception text is logged through Debug.LogError, so it appears as an error
            // entry; Unity logs script exceptions through Debug.LogException.
            Debug.LogError(e.ToString());
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.m_EnabledNotified && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnabledNotified = true;
                Call(mb, "OnEnable");
            }
        }

        // The object has just become active in hierarchy: Awake and OnEnable on its scripts, then
        // on its active children, parents first.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed)
                    AwakeAndEnable(mb);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf && child.m_GameObject.activeInHierarchy)
                    Activate(child.m_GameObject);
            }
        }

        // The object has just become inactive in hierarchy: OnDisable on its enabled scripts and
        // on its children's; their coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                    continue;
                if (mb.m_EnabledNotified)
                {
                    mb.m_EnabledNotified = false;
                    Call(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf)
                    Deactivate(child.m_GameObject);
            }
        }

        // Messages reach the scripts of active objects only, disabled scripts included.
        static bool Deliver(GameObject go, string name, object value, bool hasValue)
        {
            if (go.m_Destroyed || !go.activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed)
                    continue;
                MethodInfo m = FindMethod(mb.GetType(), name, value, hasValue);
                if (m == null)
                    continue;
                received = true;
                Invoke(mb, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
            }
            return received;
        }

        static void NoReceiver(GameObject go, string name, bool received, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void SendTo(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            NoReceiver(go, name, Deliver(go, name, value, hasValue), options);
        }

        internal static void Broadcast(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            NoReceiver(go, name, BroadcastTree(go, name, value, hasValue), options);
        }

        static bool BroadcastTree(GameObject go, string name, object value, bool hasValue)
        {
            bool received = Deliver(go, name, value, hasValue);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (BroadcastTree(child.m_GameObject, name, value, hasValue))
                    received = true;
            }
            return received;
        }
    }
}
