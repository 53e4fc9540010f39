// Stand-in for the Unity engine (UnityEngine's serialization and inspector attributes, PropertyAttribute): metadata only.
// Skeleton; the engine stand-in issue adds the rest.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class SerializeField : Attribute { }
}
