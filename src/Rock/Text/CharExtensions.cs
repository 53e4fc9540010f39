public static class CharExtensions
{
    private const string HexDigits = "0123456789ABCDEF";

    /// <summary>The two hexadecimal digits of the byte.</summary>
    public static void ByteToHex(byte value, out char high, out char low)
    {
        high = HexDigits[value >> 4];
        low = HexDigits[value & 0xF];
    }
}
