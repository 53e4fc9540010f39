using System;

// Bit operations on flag enums of any underlying size, without boxing.
public static class EnumExtensions
{
    public static unsafe ulong ToUInt64<T>(this T value) where T : unmanaged, Enum
    {
        switch (sizeof(T))
        {
            case 1: return *(byte*)&value;
            case 2: return *(ushort*)&value;
            case 4: return *(uint*)&value;
            default: return *(ulong*)&value;
        }
    }

    private static unsafe T FromUInt64<T>(ulong bits) where T : unmanaged, Enum
    {
        T value = default;
        switch (sizeof(T))
        {
            case 1: *(byte*)&value = (byte)bits; break;
            case 2: *(ushort*)&value = (ushort)bits; break;
            case 4: *(uint*)&value = (uint)bits; break;
            default: *(ulong*)&value = bits; break;
        }
        return value;
    }

    // True when every flag of 'flags' is set in the value.
    public static bool HasFlags<T>(this T value, T flags) where T : unmanaged, Enum => (value.ToUInt64() & flags.ToUInt64()) == flags.ToUInt64();

    // The value with the flags set or cleared.
    public static T SetFlags<T>(this T value, T flags, bool set) where T : unmanaged, Enum
    {
        return FromUInt64<T>(set ? value.ToUInt64() | flags.ToUInt64() : value.ToUInt64() & ~flags.ToUInt64());
    }
}
