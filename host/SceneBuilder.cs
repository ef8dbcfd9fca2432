// The start (host): does Unity's part of loading a scene for the scripts in src. The scenes are not
// in the repo, so the screen is built from the scripts' own fields: each serialized reference field
// of a concrete component type gets a fresh child object of that type (one shared object for the
// scene-level singletons), arrays and lists are empty and strings are empty, as Unity's
// serialization leaves them. Everything is built inactive and activated at the end, so Awake,
// OnEnable and Start run as they do when a scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SceneBuilder
{
    public readonly GameObject root;
    readonly Dictionary<Type, Component> _shared = new Dictionary<Type, Component>();
    readonly Type[] _sharedTypes;

    public SceneBuilder(string name, params Type[] sharedTypes)
    {
        root = new GameObject(name);
        root.SetActive(false);
        _sharedTypes = sharedTypes;
    }

    /// <summary>A scene-level object: one per scene, found by the scripts rather than held.</summary>
    public T Add<T>() where T : Component
    {
        return (T)Shared(typeof(T));
    }

    /// <summary>The scene's main screen. The objects it refers to sit under a UI root that comes
    /// before it, so they wake before the screen registers its handlers on them.</summary>
    public T Screen<T>() where T : Component
    {
        _uiRoot = NewChild(root.transform, "UI Root").transform;
        return Add<T>();
    }

    Transform _uiRoot;

    /// <summary>A fresh object of type T under parent, its references filled.</summary>
    public T AddChild<T>(Component parent, string name) where T : Component
    {
        return (T)Create(typeof(T), parent.transform, name);
    }

    public GameObject Activate()
    {
        root.SetActive(true);
        return root;
    }

    bool IsShared(Type type)
    {
        foreach (Type t in _sharedTypes)
            if (t.IsAssignableFrom(type)) return true;
        for (Type t = type; t != null; t = t.BaseType)
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SingletonBase<>)) return true;
        return false;
    }

    Component Shared(Type type)
    {
        foreach (var pair in _shared)
            if (type.IsAssignableFrom(pair.Key)) return pair.Value;
        Component c = Create(type, root.transform, type.Name);
        return c;
    }

    static GameObject NewChild(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.layer = parent.gameObject.layer;
        return go;
    }

    Component Create(Type type, Transform parent, string name)
    {
        GameObject go = NewChild(parent, name);
        Component c = AddComponent(go, type);
        if (IsShared(type)) _shared[type] = c;
        Fill(c);
        return c;
    }

    static Component AddComponent(GameObject go, Type type)
    {
        return type == typeof(Transform) ? go.transform : go.AddComponent(type);
    }

    public static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                if (f.IsInitOnly || f.IsNotSerialized) continue;
                if (!f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), true).Length == 0) continue;
                // State the script keeps for itself: the scene leaves it unset.
                if (f.GetCustomAttributes(typeof(HideInInspector), true).Length > 0) continue;
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                yield return f;
            }
        }
    }

    /// <summary>Fills c's serialized fields as the scene would have them.</summary>
    public void Fill(Component c)
    {
        foreach (FieldInfo f in SerializedFields(c.GetType())) {
            Type ft = f.FieldType;
            object value = f.GetValue(c);
            if (ft == typeof(string)) {
                if (value == null) f.SetValue(c, string.Empty);
            } else if (ft.IsArray) {
                if (value == null) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
            } else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
                if (value == null) f.SetValue(c, Activator.CreateInstance(ft));
            } else if (ft == typeof(GameObject)) {
                // A scene object, or for a field named as one, a prefab asset.
                if (value == null || !(value as UnityEngine.Object))
                    f.SetValue(c, f.Name.ToLower().Contains("prefab") ? EngineHost.CreatePrefab(f.Name) : NewChild(c.transform, f.Name));
            } else if (typeof(Component).IsAssignableFrom(ft) && (value == null || !(value as UnityEngine.Object))) {
                // A plain widget reference: a sprite, the widget the scenes use most.
                if (ft == typeof(UIWidget)) ft = typeof(UISprite);
                if (!ft.IsAbstract) f.SetValue(c, Resolve(ft, c, f));
            }
        }
    }

    /// <summary>The field each object was made for.</summary>
    public readonly Dictionary<Component, FieldInfo> fieldOf = new Dictionary<Component, FieldInfo>();

    Component Resolve(Type type, Component owner, FieldInfo field)
    {
        if (IsShared(type)) return Shared(type);
        // A reference to a type one of the owner's ancestors is (the window a list sits in): the
        // nearest such ancestor.
        for (Transform t = owner.transform.parent; t != null && type != typeof(Transform); t = t.parent) {
            Component found = t.GetComponent(type);
            if (found != null) return found;
        }
        Component made = Create(type, _uiRoot != null && owner.transform.parent == root.transform ? _uiRoot : owner.transform, field.Name);
        fieldOf[made] = field;
        return made;
    }
}
