using System;
using System.Runtime.CompilerServices;

// Fields of objects reached by their byte offset, as reflection data keeps them.
public static class UnsafeUtils
{
    // Where the first field of an object lies from the object's address.
    private static readonly int s_dataOffset = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.GetFieldOffset(typeof(RawObject).GetField(nameof(RawObject.Data)));

    // The field at 'offset' (UnsafeUtility.GetFieldOffset of a class field) from the object's address.
    public static ref T GetClassField<T>(this object obj, int offset) =>
        ref Unsafe.As<byte, T>(ref Unsafe.AddByteOffset(ref Unsafe.As<RawObject>(obj).Data, (IntPtr)(offset - s_dataOffset)));

    private sealed class RawObject
    {
        public byte Data;
    }
}
