// Character helpers for text writers.
public static class CharExtensions
{
    // The two uppercase hex digits of the byte.
    public static void ByteToHex(byte value, out char high, out char low)
    {
        high = HexDigit(value >> 4);
        low = HexDigit(value & 0xF);
    }

    private static char HexDigit(int value) => (char)(value < 10 ? '0' + value : 'A' + value - 10);
}
