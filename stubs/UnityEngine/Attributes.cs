// Stand-in for the Unity engine's script attributes (UnityEngine, UnityEngine.Serialization):
// SerializeField, HideInInspector, RequireComponent, ExecuteInEditMode and FormerlySerializedAs.
// They only mark fields and classes; RequireComponent keeps its types for AddComponent (the object
// model adds the required components).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        // Stand-in API: the component types this attribute asks for (the second may be null).
        public readonly Type requiredComponent;
        public readonly Type requiredComponent2;

        public RequireComponent(Type requiredComponent)
        {
            this.requiredComponent = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            this.requiredComponent = requiredComponent;
            this.requiredComponent2 = requiredComponent2;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    // A script names this namespace in a using; nothing uses the attribute.
    public class FormerlySerializedAs : Attribute
    {
    }
}
