// Stand-in for the engine's UnityEngine.Object: the base of every engine object (name, instance id,
// destroyed state and the null comparison that goes with it), Destroy, Instantiate and
// FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceID;

        int m_InstanceID;
        string m_Name = "";
        // Set once the engine has destroyed the object; from then on it compares equal to null.
        internal bool m_Destroyed;
        // Set by Destroy until the end of the frame that carries it out.
        internal bool m_DestroyPending;

        public Object()
        {
            m_InstanceID = ++s_NextInstanceID;
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return CompareBaseObjects(this, (Object)other);
        }

        public override string ToString()
        {
            return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = (object)a == null || a.m_Destroyed;
            bool bNull = (object)b == null || b.m_Destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareBaseObjects(exists, null);
        }

        // Destroy is carried out at the end of the current frame (or before the next frame starts
        // when called between frames), as the engine does; until then the object stays usable.
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.m_DestroyPending)
                return;
            obj.m_DestroyPending = true;
            EngineHost.QueueDestroy(obj);
        }

        /// <summary>
        /// DestroyImmediate here destroys any object at once, assets included, and takes no
        /// allowDestroyingAssets argument; Unity refuses to destroy an asset this way unless that
        /// argument is true, and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null)
                return;
            DestroyNow(obj);
        }

        /// <summary>
        /// This stub marks whatever GameObject it reaches, child objects included; Unity keeps only
        /// root objects (or components on root objects) across scene loads and warns when the
        /// object has a parent.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (go == null && c != null)
                go = c.gameObject;
            if (go != null)
                go.m_DontDestroyOnLoad = true;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    c.m_DestroyPending = false;
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null)
                {
                    if (mb.m_EnabledNotified)
                    {
                        mb.m_EnabledNotified = false;
                        Messages.Call(mb, "OnDisable");
                    }
                    mb.StopAllCoroutines();
                    if (mb.m_Awoken)
                        Messages.Call(mb, "OnDestroy");
                }
                if (c.m_GameObject != null)
                    c.m_GameObject.m_Components.Remove(c);
            }
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            // OnDisable on what is active, OnDestroy on everything that woke, then the whole
            // subtree is marked destroyed and cut from its parent.
            if (go.activeInHierarchy)
                Messages.Deactivate(go);
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_Destroyed)
                        continue;
                    mb.StopAllCoroutines();
                    if (mb.m_Awoken)
                        Messages.Call(mb, "OnDestroy");
                }
            }
            Transform t = go.transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            foreach (GameObject g in subtree)
            {
                foreach (Component c in g.m_Components)
                    c.m_Destroyed = true;
                g.m_Destroyed = true;
            }
        }

        static void CollectSubtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.m_Children)
                CollectSubtree(child.m_GameObject, list);
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original);
        }

        static Object Clone(Object original)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (comp != null)
                go = comp.gameObject;
            if (go == null)
            {
                // MemberwiseClone shares every reference field (arrays, lists, nested objects)
                // between original and clone unless the type's OnCloned replaces it, whereas Unity
                // copies an asset through its serializer, so the clone gets its own copies of that
                // data.
                Object asset = (Object)original.MemberwiseClone();
                asset.m_InstanceID = ++s_NextInstanceID;
                asset.m_DestroyPending = false;
                asset.m_Name = original.name + "(Clone)";
                asset.OnCloned();
                return asset;
            }

            // Copy the hierarchy first (objects and empty components, no messages), then the
            // serialized fields with references into the hierarchy pointing at the copy, then wake
            // the copy if it is active.
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(go, null, map);
            copy.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                    FieldCopier.CopyFields(pair.Key, pair.Value, map, 0);
            }
            if (copy.activeInHierarchy)
                Messages.Activate(copy);
            return comp != null ? map[comp] : copy;
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject dest = new GameObject(source.name);
            dest.m_ActiveSelf = source.m_ActiveSelf;
            dest.layer = source.layer;
            dest.tag = source.tag;
            dest.hideFlags = source.hideFlags;
            map[source] = dest;
            Transform st = source.transform;
            Transform dt = dest.transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (parent != null)
            {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
            }
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                    continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                dest.AttachComponent(n);
                map[c] = n;
            }
            foreach (Transform child in st.m_Children)
                CopyHierarchy(child.m_GameObject, dt, map);
            return dest;
        }

        // Lets an asset type copy what MemberwiseClone shares (pixel arrays and the like).
        internal virtual void OnCloned()
        {
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineHost.s_GameObjects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    result.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                        result.Add(c);
                }
            }
            // The array's element type is the type asked for, as the engine makes it.
            Object[] found = (Object[])Array.CreateInstance(type, result.Count);
            result.CopyTo(found);
            return found;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }
    }

    // Copies a component's serialized fields the way the engine's serializer sees them: public
    // instance fields without [NonSerialized] and non-public ones with [SerializeField], of a type
    // the engine can serialize. Engine objects inside the copied hierarchy are remapped to the copy.
    internal static class FieldCopier
    {
        const int MaxDepth = 7;

        public static void CopyFields(object source, object dest, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                        f.SetValue(dest, CopyValue(f.GetValue(source), map, depth));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
                return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                return false;
            Type t = f.FieldType;
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (IsList(t))
                return IsElementType(t.GetGenericArguments()[0]);
            return IsElementType(t);
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static bool IsElementType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t == typeof(object) || typeof(Delegate).IsAssignableFrom(t) || t.IsArray || t.IsGenericType)
                return false;
            if (t.IsValueType)
                return t.Namespace == "UnityEngine" || t.IsSerializable;
            return t.IsClass && !t.IsAbstract && t.IsSerializable;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the copy here, while Unity's serializer gives a null
            // field of a serializable class, array or list a new empty value when it copies an
            // object.
            if (value == null)
                return null;
            Object obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            Type t = value.GetType();
            if (t.IsValueType || t == typeof(string))
                return value;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                    dst.SetValue(CopyValue(src.GetValue(i), map, depth), i);
                return dst;
            }
            if (IsList(t))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in src)
                    dst.Add(CopyValue(item, map, depth));
                return dst;
            }
            if (depth >= MaxDepth)
                return null;
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : FormatterServices.GetUninitializedObject(t);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }
    }
}
