/*
 * Appends numbers and composite-format text to a StringBuilder using the invariant culture. Every
 * numeric path ends in WriteNumber, which takes digits already rendered by ToString and adds left
 * padding, the sign, group separators and extra zero decimals. ConcatFormat packs up to seven
 * generic arguments into an Args struct. Format then walks the format string and parses each
 * item's index, alignment and format into FormatArgs over the call's defaults. It hands the
 * matching argument to ConcatValue, which dispatches on the runtime type and then pads the result
 * to the alignment.
 */
using System;
using System.Globalization;
using System.Text;

// Writing numbers and format strings into a StringBuilder ("{0}", "{1:0.0}", "{2,5:000}", "{{" for a brace).
public static class StringBuilderExtensions
{
    /// <summary>
    /// Widening to long means decimal places are appended as literal zeros: 5 with decimalPlaces 2
    /// writes "5.00".
    /// </summary>
    public static StringBuilder Concat(this StringBuilder text, int value, uint decimalPlaces = 0, uint padding = 0) => text.Concat((long)value, decimalPlaces, padding);
    // The integer right-aligned in 'padding' characters, filled on the left with 'fillChar'.
    public static StringBuilder Concat(this StringBuilder text, int value, uint padding, char fillChar) => WriteNumber(text, value.ToString(CultureInfo.InvariantCulture), 0, padding, fillChar);
    public static StringBuilder Concat(this StringBuilder text, ulong value) => WriteNumber(text, value.ToString(CultureInfo.InvariantCulture), 0, 0);
    public static StringBuilder Concat(this StringBuilder text, long value, uint decimalPlaces = 0, uint padding = 0) => WriteNumber(text, value.ToString(CultureInfo.InvariantCulture), decimalPlaces, padding);
    public static StringBuilder Concat(this StringBuilder text, float value, uint decimalPlaces) => text.Concat((double)value, decimalPlaces);
    /// <summary>
    /// The value is rounded by the "F" format, so 1.26 with one decimal place writes "1.3".
    /// </summary>
    public static StringBuilder Concat(this StringBuilder text, double value, uint decimalPlaces) => WriteNumber(text, value.ToString("F" + decimalPlaces, CultureInfo.InvariantCulture), 0, 0);

    // Padding is the minimal width of the integer part.
    private static StringBuilder WriteNumber(StringBuilder text, string digits, uint decimalPlaces, uint padding, char padChar = '0', string separator = null)
    {
        int point = digits.IndexOf('.');
        int integerEnd = point >= 0 ? point : digits.Length;
        bool negative = digits.Length > 0 && digits[0] == '-';
        int integerStart = negative ? 1 : 0;
        int integerDigits = integerEnd - integerStart;
        // Separators fall only between full groups of three, so 7 integer digits give (7 - 1) / 3
        // = 2 separators.
        int groups = string.IsNullOrEmpty(separator) ? 0 : (integerDigits - 1) / 3;
        // width counts the sign and the separators but not the fraction, so padding sets the
        // minimal width of the integer part.
        int width = integerEnd + groups * (separator?.Length ?? 0);
        // With '0' as filler the sign goes before the padding, so -42 in width 5 gives "-0042".
        // With any other filler the sign follows the padding, giving "  -42".
        if (padChar == '0' && negative) text.Append('-');
        for (int i = width; i < padding; i++) text.Append(padChar);
        if (padChar != '0' && negative) text.Append('-');
        for (int i = integerStart; i < integerEnd; i++)
        {
            text.Append(digits[i]);
            int left = integerEnd - i - 1;
            // left counts the digits still to write, and a separator follows each digit that
            // leaves a multiple of three, so 1234567 with "," becomes "1,234,567".
            if (groups > 0 && left > 0 && left % 3 == 0) text.Append(separator);
        }
        // Fraction digits from the input, point included, are copied unchanged.
        if (point >= 0) text.Append(digits, point, digits.Length - point);
        // Only the integer callers pass decimalPlaces; they get a point followed by that many
        // zeros.
        if (decimalPlaces > 0) text.Append('.').Append('0', (int)decimalPlaces);
        return text;
    }

    // Writes a number as the format says.
    public static StringBuilder ConcatNumber(this StringBuilder text, double value, bool integer, in FormatArgs format)
    {
        // Scaling comes before formatting, so 0.256 with "P1" writes "25.6%".
        if (format.Percent) value *= 100;
        string separator = format.ThousandSeparation ? format.Separator : null;
        // Without decimal places, integers are truncated to long and other values use default
        // ToString, so 1.5 writes "1.5". With decimal places, an integer gets zero decimals: 7
        // with "0.00" gives "7.00". Other values, and every percent, are rounded by "F".
        if (!format.HasDecimalPlaces) WriteNumber(text, integer && !format.Percent ? ((long)value).ToString(CultureInfo.InvariantCulture) : value.ToString(CultureInfo.InvariantCulture), 0, format.Padding, format.PadChar, separator);
        else if (integer && !format.Percent) WriteNumber(text, ((long)value).ToString(CultureInfo.InvariantCulture), format.DecimalPlaces, format.Padding, format.PadChar, separator);
        else WriteNumber(text, value.ToString("F" + format.DecimalPlaces, CultureInfo.InvariantCulture), 0, format.Padding, format.PadChar, separator);
        if (format.Percent) text.Append('%');
        return text;
    }

    public static StringBuilder ConcatValue<T>(this StringBuilder text, T value) => text.ConcatValue(value, FormatArgs.Default);

    public static StringBuilder ConcatValue<T>(this StringBuilder text, T value, FormatArgs format)
    {
        int start = text.Length;
        switch (value)
        {
            // null writes nothing but still receives alignment padding.
            case null: break;
            // IFormattableValue is tested before the built-in types, so a custom value writes its
            // own text for every format.
            case IFormattableValue formattable: formattable.Write(format, text); break;
            case string s: text.Append(s); break;
            case int i: text.ConcatNumber(i, true, format); break;
            case long l: text.ConcatNumber(l, true, format); break;
            case uint u: text.ConcatNumber(u, true, format); break;
            // A ulong without number formatting is written directly. Otherwise it goes through
            // double like the other integers, which is exact only up to 2^53.
            case ulong ul when !format.HasDecimalPlaces && format.Padding == 0 && !format.ThousandSeparation: text.Append(ul.ToString(CultureInfo.InvariantCulture)); break;
            case ulong ul: text.ConcatNumber(ul, true, format); break;
            case short sh: text.ConcatNumber(sh, true, format); break;
            case ushort us: text.ConcatNumber(us, true, format); break;
            case byte b: text.ConcatNumber(b, true, format); break;
            case sbyte sb: text.ConcatNumber(sb, true, format); break;
            // Without decimal places a float is reparsed from its own shortest string, so 0.1f
            // writes "0.1" and not the extra digits of its double value.
            case float f: text.ConcatNumber(format.HasDecimalPlaces ? f : double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture), false, format); break;
            case double d: text.ConcatNumber(d, false, format); break;
            case decimal m: text.ConcatNumber((double)m, false, format); break;
            // Other IFormattable values receive the item's raw format, or null when the item had
            // none.
            case IFormattable formattable: text.Append(formattable.ToString(format.Raw.Length > 0 ? format.Raw : null, CultureInfo.InvariantCulture)); break;
            default: text.Append(value.ToString()); break;
        }
        int length = text.Length - start;
        // Positive alignment pads on the left and negative on the right: "{0,5}" of 42 gives "
        // 42", and "{0,-5}" gives "42   ".
        int width = Math.Abs(format.Alignment);
        if (length < width)
        {
            if (format.Alignment > 0) text.Insert(start, " ", width - length);
            else text.Append(' ', width - length);
        }
        return text;
    }

    /// <summary>
    /// None fills unused slots. Format checks the index against Count before writing, so these
    /// slots are never written.
    /// </summary>
    public struct None { }

    private interface IArgs
    {
        int Count { get; }
        void Write(int index, StringBuilder text, FormatArgs format);
    }

    /// <summary>
    /// Each argument is kept at its own generic type until ConcatValue receives it.
    /// </summary>
    private readonly struct Args<T0, T1, T2, T3, T4, T5> : IArgs
    {
        private readonly T0 m_0; private readonly T1 m_1; private readonly T2 m_2; private readonly T3 m_3; private readonly T4 m_4; private readonly T5 m_5;

        public Args(int count, T0 a0, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5)
        {
            Count = count;
            m_0 = a0; m_1 = a1; m_2 = a2; m_3 = a3; m_4 = a4; m_5 = a5;
        }

        public int Count { get; }

        public void Write(int index, StringBuilder text, FormatArgs format)
        {
            switch (index)
            {
                case 0: text.ConcatValue(m_0, format); break;
                case 1: text.ConcatValue(m_1, format); break;
                case 2: text.ConcatValue(m_2, format); break;
                case 3: text.ConcatValue(m_3, format); break;
                case 4: text.ConcatValue(m_4, format); break;
                case 5: text.ConcatValue(m_5, format); break;
            }
        }
    }

    /// <summary>
    /// Seven arguments reuse the six-slot struct for indices 0 to 5 and hold the seventh
    /// separately. This struct reports Count 7 itself.
    /// </summary>
    private readonly struct Args7<T0, T1, T2, T3, T4, T5, T6> : IArgs
    {
        private readonly Args<T0, T1, T2, T3, T4, T5> m_first; private readonly T6 m_6;

        public Args7(T0 a0, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6)
        {
            m_first = new Args<T0, T1, T2, T3, T4, T5>(6, a0, a1, a2, a3, a4, a5);
            m_6 = a6;
        }

        public int Count => 7;

        public void Write(int index, StringBuilder text, FormatArgs format)
        {
            if (index == 6) text.ConcatValue(m_6, format);
            else m_first.Write(index, text, format);
        }
    }

    private static StringBuilder Format<TArgs>(StringBuilder text, ReadOnlySpan<char> format, TArgs args, FormatArgs defaults) where TArgs : IArgs
    {
        int i = 0;
        while (i < format.Length)
        {
            // A brace followed by the same brace is written once and both are consumed, so "{{"
            // gives "{" and "}}" gives "}". A lone '}' is written as it is.
            char c = format[i++];
            bool doubled = i < format.Length && format[i] == c;
            if (c == '}' && doubled || c == '{' && doubled) i++;
            if (c != '{' || doubled)
            {
                text.Append(c);
                continue;
            }
            int end = format.Slice(i).IndexOf('}');
            // An item runs to the next '}'; without one, the call throws FormatException.
            if (end < 0) throw new FormatException("Format item is not closed: " + format.ToString());
            var item = format.Slice(i, end);
            i += end + 1;
            // Item "{1,6:0.0}" splits at ':' into head "1,6" and format "0.0", then at ',' into
            // index 1 and alignment 6. The format is parsed over the call's defaults, so a
            // SimpleNumberFormat applies where the item has none.
            int colon = item.IndexOf(':');
            var head = colon >= 0 ? item.Slice(0, colon) : item;
            var itemFormat = FormatArgs.Parse(colon >= 0 ? item.Slice(colon + 1) : ReadOnlySpan<char>.Empty, defaults);
            int comma = head.IndexOf(',');
            if (comma >= 0)
            {
                itemFormat.Alignment = int.Parse(head.Slice(comma + 1).Trim().ToString(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
                head = head.Slice(0, comma);
            }
            // NumberStyles.None accepts only digits after trimming, so a signed index throws
            // FormatException. An index at or above the argument count also throws.
            if (!int.TryParse(head.Trim().ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out int index)) throw new FormatException("Bad format item: {" + item.ToString() + "}");
            if (index >= args.Count) throw new FormatException($"Format item {{{index}}} has no argument ({args.Count} given)");
            args.Write(index, text, itemFormat);
        }
        return text;
    }

    /// <summary>
    /// Overloads without a SimpleNumberFormat start each item from FormatArgs.Default, which has no
    /// decimal places, so plain numbers are written in full.
    /// </summary>
    public static StringBuilder ConcatFormat<T0>(this StringBuilder text, string format, T0 arg0) => Format(text, format.AsSpan(), new Args<T0,None,None,None,None,None>(1, arg0, default, default, default, default, default), FormatArgs.Default);
    public static StringBuilder ConcatFormat<T0>(this StringBuilder text, string format, T0 arg0, SimpleNumberFormat numberFormat) => Format(text, format.AsSpan(), new Args<T0,None,None,None,None,None>(1, arg0, default, default, default, default, default), FormatArgs.From(numberFormat));
    public static StringBuilder ConcatFormat<T0>(this StringBuilder text, ReadOnlySpan<char> format, T0 arg0, SimpleNumberFormat numberFormat) => Format(text, format, new Args<T0,None,None,None,None,None>(1, arg0, default, default, default, default, default), FormatArgs.From(numberFormat));
    public static StringBuilder ConcatFormat<T0,T1>(this StringBuilder text, string format, T0 arg0, T1 arg1) => Format(text, format.AsSpan(), new Args<T0,T1,None,None,None,None>(2, arg0, arg1, default, default, default, default), FormatArgs.Default);
    public static StringBuilder ConcatFormat<T0,T1>(this StringBuilder text, string format, T0 arg0, T1 arg1, SimpleNumberFormat numberFormat) => Format(text, format.AsSpan(), new Args<T0,T1,None,None,None,None>(2, arg0, arg1, default, default, default, default), FormatArgs.From(numberFormat));
    public static StringBuilder ConcatFormat<T0,T1>(this StringBuilder text, ReadOnlySpan<char> format, T0 arg0, T1 arg1, SimpleNumberFormat numberFormat) => Format(text, format, new Args<T0,T1,None,None,None,None>(2, arg0, arg1, default, default, default, default), FormatArgs.From(numberFormat));
    public static StringBuilder ConcatFormat<T0,T1,T2>(this StringBuilder text, string format, T0 arg0, T1 arg1, T2 arg2) => Format(text, format.AsSpan(), new Args<T0,T1,T2,None,None,None>(3, arg0, arg1, arg2, default, default, default), FormatArgs.Default);
    public static StringBuilder ConcatFormat<T0,T1,T2,T3>(this StringBuilder text, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Format(text, format.AsSpan(), new Args<T0,T1,T2,T3,None,None>(4, arg0, arg1, arg2, arg3, default, default), FormatArgs.Default);
    /// <summary>
    /// A null numberFormat falls back to FormatArgs.Default.
    /// </summary>
    public static StringBuilder ConcatFormat<T0,T1,T2,T3,T4,T5>(this StringBuilder text, ReadOnlySpan<char> format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, SimpleNumberFormat? numberFormat) => Format(text, format, new Args<T0,T1,T2,T3,T4,T5>(6, arg0, arg1, arg2, arg3, arg4, arg5), numberFormat.HasValue ? FormatArgs.From(numberFormat.Value) : FormatArgs.Default);
    public static StringBuilder ConcatFormat<T0,T1,T2,T3,T4,T5,T6>(this StringBuilder text, string format, T0 arg0, T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5, T6 arg6, SimpleNumberFormat numberFormat) => Format(text, format.AsSpan(), new Args7<T0,T1,T2,T3,T4,T5,T6>(arg0, arg1, arg2, arg3, arg4, arg5, arg6), FormatArgs.From(numberFormat));

    // The string as a format argument.
    public static SubformatStringSpan CreateSubformat(this string text) => new SubformatStringSpan(text);

    // Copies the text into the buffer (grown when too small).
    public static void CopyTo(this StringBuilder text, ref char[] buffer)
    {
        // The buffer is replaced only when it is too short, and it may be longer than the text, so
        // text.Length tells how many chars are valid.
        if (buffer == null || buffer.Length < text.Length) buffer = new char[ArrayHelper.CalculateCapacity(buffer?.Length ?? 0, text.Length)];
        text.CopyTo(0, buffer, 0, text.Length);
    }

    public static bool EqualsString(this StringBuilder text, string value)
    {
        // The text is compared char by char without building a string. A null value never matches,
        // not even an empty builder.
        if (value == null || text.Length != value.Length) return false;
        for (int i = 0; i < value.Length; i++)
            if (text[i] != value[i]) return false;
        return true;
    }

    // Removes the trailing characters that are among 'trimChars'.
    public static StringBuilder TrimEnd(this StringBuilder text, string trimChars)
    {
        int length = text.Length;
        while (length > 0 && trimChars.IndexOf(text[length - 1]) >= 0) length--;
        // Shortening Length drops the trailing chars in one step; if every char is trimmed, the
        // text becomes empty.
        text.Length = length;
        return text;
    }
}
