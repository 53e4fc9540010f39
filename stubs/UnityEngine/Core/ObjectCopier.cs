// Stand-in for the Unity engine's serialization as Instantiate uses it: the game's fields that Unity serializes (public or
// [SerializeField], not [NonSerialized], of a serializable type) are copied deeply, the engine's own state is copied
// whole, and references to objects inside the copied tree point to their copies. Objects held by [SerializeReference]
// fields are copied whatever their type, once per copied object, so that references shared inside it stay shared.
// A new object's serialized fields are filled as Unity's serializer leaves them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class ObjectCopier
    {
        private const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_Engine = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        [ThreadStatic] private static Dictionary<object, object> s_Refs;

        private sealed class ByReference : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y) => ReferenceEquals(x, y);
            int IEqualityComparer<object>.GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            bool byRef = f.IsDefined(typeof(SerializeReference), true);
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && !byRef) return false;
            return byRef || IsSerializableType(f.FieldType, true);
        }

        private static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowCollection && ElementType(t) is Type e) return IsSerializableType(e, false);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Assembly == s_Engine) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsSerializable || t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static Type ElementType(Type t) =>
            t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() :
            t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    foreach (var f in t.GetFields(kFields))
                        if (t.Assembly == s_Engine ? !f.IsNotSerialized && !f.IsLiteral : IsSerialized(f)) list.Add(f);
                return s_Fields[type] = list.ToArray();
            }
        }

        // As Unity's serializer leaves a new object: null serialized fields get "", an empty array or list or a new instance; references stay null.
        internal static void InitSerializedFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                if (f.DeclaringType.Assembly == s_Engine || t.IsValueType || f.IsDefined(typeof(SerializeReference), true) || f.GetValue(target) != null) continue;
                object value = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : ElementType(t) != null ? Activator.CreateInstance(t)
                    : !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(kFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : null;
                if (value == null) continue;
                if (!(value is string) && !(value is IList)) InitSerializedFields(value, depth + 1);
                f.SetValue(target, value);
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<int, Object> map, int depth = 0)
        {
            if (depth == 0) (s_Refs ??= new Dictionary<object, object>(new ByReference())).Clear();
            (src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth + 1, f.IsDefined(typeof(SerializeReference), true)));
            (dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object Copy(object v, Dictionary<int, Object> map, int depth, bool byRef = false)
        {
            switch (v)
            {
                // A null stays null in the copy, whereas Unity's serializer keeps no null in a
                // string, array, list or serializable class field and fills it with an empty value
                // or a new instance, as InitSerializedFields does.
                case null: return null;
                case Object o: return map.TryGetValue(o.GetInstanceID(), out var c) ? c : o;
                case string _: return v;
                case Array a when a.Rank == 1:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map, depth, byRef), i);
                    return arr;
            }
            // The copy is made from the value's runtime type, so a derived instance in a field
            // declared as its base stays derived; outside [SerializeReference], Unity's serializer
            // writes only the declared type's fields and gives back an instance of that declared
            // type.
            var t = v.GetType();
            byRef &= !t.IsValueType;
            if (byRef && s_Refs.TryGetValue(v, out var shared)) return shared;
            if (t.IsPrimitive || t.IsEnum || depth > 10 && !byRef) return depth > 10 && !t.IsValueType ? null : v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) list.Add(Copy(e, map, depth, byRef));
                return list;
            }
            if (t.IsValueType && t.Assembly == s_Engine) return v;
            if (!byRef && !IsSerializableType(t, false) && !t.IsValueType) return v;
            var copy = t.IsValueType ? Activator.CreateInstance(t)
                : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
            if (byRef) s_Refs[v] = copy;
            CopyFields(v, copy, map, byRef ? 1 : depth);
            return copy;
        }
    }
}
