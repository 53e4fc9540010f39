// Stand-in for Unity.Collections.LowLevel.Unsafe (UnsafeUtility, NativeArrayUnsafeUtility, NativeListUnsafeUtility): raw memory access.
using System;
using System.Reflection;

namespace Unity.Collections.LowLevel.Unsafe
{
#pragma warning disable CS8500 // pointers to generic values, as the Unity API has them
    public static unsafe class UnsafeUtility
    {
        /// <summary>
        /// Unlike Unity, which takes only structs here, this stub has no struct constraint, so a
        /// reference type gives the size of a reference.
        /// </summary>
        public static int SizeOf<T>() => sizeof(T);
        public static void* AddressOf<T>(ref T output) where T : struct { fixed (T* p = &output) return p; }
        public static ref T As<U, T>(ref U from) { fixed (U* p = &from) return ref *(T*)p; }
        public static ref T AsRef<T>(void* ptr) where T : struct => ref *(T*)ptr;
        public static ref T ArrayElementAsRef<T>(void* ptr, int index) where T : struct => ref *((T*)ptr + index);

        // Offset from the start of a struct, or from the object reference for a class field (what Unity's pinned object address gives).
        public static int GetFieldOffset(FieldInfo field)
        {
            Type owner = field.DeclaringType;
            object instance = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(owner);
            var offset = typeof(UnsafeUtility).GetMethod(nameof(OffsetIn), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(field.FieldType);
            int result = (int)offset.Invoke(null, new[] { instance, field });
            return owner.IsValueType ? result - IntPtr.Size : result;
        }

        static int OffsetIn<TField>(object instance, FieldInfo field)
        {
            ref TField value = ref __refvalue(TypedReference.MakeTypedReference(instance, new[] { field }), TField);
            fixed (TField* p = &value)
            {
                TypedReference self = __makeref(instance);
                return (int)((byte*)p - (byte*)**(IntPtr**)&self);
            }
        }
    }
#pragma warning restore CS8500

    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeArray<T> nativeArray) where T : struct => nativeArray.m_Buffer.Pointer(nativeArray.m_Start);
    }

    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafeReadOnlyPtr<T>(this NativeList<T> list) where T : struct => list.Pointer();
    }
}
