// Stand-in for the engine's UnityEngine.GameObject: components, active state, layer and tag,
// component lookup over the hierarchy and messages sent by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        Transform m_Transform;
        internal bool m_ActiveSelf = true;
        // A prefab asset (CreatePrefab, Resources): not in the scene, never active in hierarchy.
        internal bool m_IsAsset;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            m_Transform = new Transform();
            AttachComponent(m_Transform);
            EngineHost.s_GameObjects.Add(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and reports an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored here, unlike Unity, whose setter throws a UnityException for a tag
        /// that is not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                GameObject g = this;
                while (true)
                {
                    if (!g.m_ActiveSelf)
                        return false;
                    Transform p = g.m_Transform.m_Parent;
                    if (p == null)
                        return !g.m_IsAsset;
                    g = p.m_GameObject;
                }
            }
        }

        // Active by its own and its parents' flags, whether or not it is in the scene (prefabs).
        internal bool activeInOwnHierarchy
        {
            get
            {
                for (GameObject g = this; g != null; g = g.m_Transform.m_Parent != null ? g.m_Transform.m_Parent.m_GameObject : null)
                {
                    if (!g.m_ActiveSelf)
                        return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!was && now)
                Messages.Activate(this);
            else if (was && !now)
                Messages.Deactivate(this);
        }

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
                EngineHost.s_Behaviours.Add(mb);
        }

        public Component AddComponent(Type componentType)
        {
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (FieldInfo f in attr.GetType().GetFields())
                {
                    Type required = f.GetValue(attr) as Type;
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            c.OnAdded();
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && activeInHierarchy)
                Messages.AwakeAndEnable(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponentInChildren(Type type)
        {
            if (!activeInOwnHierarchy)
                return null;
            return FindInChildren(this, type);
        }

        static Component FindInChildren(GameObject go, Type type)
        {
            Component c = go.GetComponent(type);
            if (c != null)
                return c;
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (!child.m_GameObject.m_ActiveSelf)
                    continue;
                c = FindInChildren(child.m_GameObject, type);
                if (c != null)
                    return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            if (includeInactive || activeInOwnHierarchy)
                CollectInChildren(this, type, includeInactive, list);
            return list.ToArray();
        }

        static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            foreach (Component c in go.m_Components)
            {
                if (type.IsInstanceOfType(c))
                    list.Add(c);
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (includeInactive || child.m_GameObject.m_ActiveSelf)
                    CollectInChildren(child.m_GameObject, type, includeInactive, list);
            }
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return Cast<T>(GetComponentsInChildren(typeof(T), includeInactive));
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        internal static T[] Cast<T>(Component[] found)
        {
            T[] result = new T[found.Length];
            for (int i = 0; i < found.Length; i++)
                result[i] = (T)(object)found[i];
            return result;
        }

        // Unity 4 shortcuts.
        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public Collider collider
        {
            get { return GetComponent<Collider>(); }
        }

        public Rigidbody rigidbody
        {
            get { return GetComponent<Rigidbody>(); }
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            Messages.SendTo(this, methodName, value, true, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            Messages.SendTo(this, methodName, null, false, options);
        }

        public void SendMessage(string methodName)
        {
            Messages.SendTo(this, methodName, null, false, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Messages.Broadcast(this, methodName, null, false, options);
        }

        public void BroadcastMessage(string methodName)
        {
            Messages.Broadcast(this, methodName, null, false, SendMessageOptions.RequireReceiver);
        }
    }
}
