using System;

public static class StringSplitExtension
{
    // Splits the text by the separator into the given parts, in order; parts the text does not have keep their value.
    public static void Split(ReadOnlySpan<char> text, string separator, ref ReadOnlySpan<char> part0, ref ReadOnlySpan<char> part1, ref ReadOnlySpan<char> part2)
    {
        if (text.IsEmpty) return;
        for (int i = 0; i < 3; i++)
        {
            int end = text.IndexOf(separator.AsSpan());
            var part = end >= 0 ? text.Slice(0, end) : text;
            if (i == 0) part0 = part;
            else if (i == 1) part1 = part;
            else part2 = part;
            if (end < 0) return;
            text = text.Slice(end + separator.Length);
        }
    }
}
