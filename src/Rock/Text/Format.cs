namespace System.Text
{
    // How a number is written when its format item has no format of its own: decimal places, minimal width
    // (filled with PadChar on the left) and the separator put between groups of thousands.
    public readonly struct SimpleNumberFormat
    {
        public readonly uint DecimalPlaces;
        public readonly uint Padding;
        public readonly char PadChar;
        public readonly string Separator;

        public SimpleNumberFormat(int decimalPlaces, int padding = 0, char padChar = '0', string separator = "") : this((uint)decimalPlaces, (uint)padding, padChar, separator) { }

        public SimpleNumberFormat(uint decimalPlaces, uint padding = 0, char padChar = '0', string separator = "")
        {
            DecimalPlaces = decimalPlaces;
            Padding = padding;
            PadChar = padChar;
            Separator = separator ?? string.Empty;
        }
    }

    // The format of one item "{index[,alignment][:format]}", written like .NET custom numeric formats ("000.0", "#,0", "P0").
    public struct FormatArgs
    {
        public string Raw;
        public int Alignment;
        public uint DecimalPlaces;
        public uint Padding;
        public bool ThousandSeparation;
        public bool Percent;
        public char PadChar;
        public string Separator;
        // False when neither the item nor a SimpleNumberFormat gave decimal places: numbers are written in full.
        public bool HasDecimalPlaces;

        public static bool operator ==(FormatArgs format, string raw) => format.Raw == raw;
        public static bool operator !=(FormatArgs format, string raw) => format.Raw != raw;
        public override bool Equals(object obj) => obj is FormatArgs other && other.Raw == Raw;
        public override int GetHashCode() => Raw?.GetHashCode() ?? 0;

        public static FormatArgs Default => new FormatArgs { Raw = string.Empty, PadChar = '0', Separator = " " };

        public static FormatArgs From(in SimpleNumberFormat format) => new FormatArgs
        {
            Raw = string.Empty, DecimalPlaces = format.DecimalPlaces, Padding = format.Padding, PadChar = format.PadChar == '\0' ? '0' : format.PadChar,
            Separator = format.Separator, ThousandSeparation = !string.IsNullOrEmpty(format.Separator), HasDecimalPlaces = true,
        };

        // Reads a format ("0.00", "P1", "#,0"...) over these defaults.
        public static FormatArgs Parse(ReadOnlySpan<char> raw, FormatArgs defaults)
        {
            var args = defaults;
            args.Raw = raw.ToString();
            if (raw.Length == 0) return args;
            char first = char.ToUpperInvariant(raw[0]);
            if ((first == 'P' || first == 'F' || first == 'N') && (raw.Length == 1 || char.IsDigit(raw[1])))
            {
                args.Percent = first == 'P';
                args.ThousandSeparation = first == 'N';
                args.DecimalPlaces = raw.Length > 1 ? uint.Parse(raw.Slice(1).ToString()) : first == 'P' ? 0u : 2u;
                args.HasDecimalPlaces = true;
                return args;
            }
            uint padding = 0, decimals = 0;
            bool point = false, numeric = false;
            foreach (char c in raw)
            {
                if (c == '0') { numeric = true; if (point) decimals++; else padding++; }
                else if (c == '#') { numeric = true; if (point) decimals++; }
                else if (c == '.') { numeric = true; point = true; }
                else if (c == ',') args.ThousandSeparation = true;
                else if (c == '%') args.Percent = true;
            }
            if (numeric)
            {
                args.Padding = padding;
                args.DecimalPlaces = decimals;
                args.HasDecimalPlaces = true;
            }
            return args;
        }
    }

    // A value that writes itself into a formatted text (a format item may hold it).
    public interface IFormattableValue
    {
        void Write(FormatArgs format, StringBuilder result);
    }

    // Passes an IFormattableValue to the format functions by value.
    public readonly struct Subformat<T> : IFormattableValue where T : IFormattableValue
    {
        public readonly T Value;

        public Subformat(T value) { Value = value; }

        public void Write(FormatArgs format, StringBuilder result) => Value.Write(format, result);

        public static implicit operator Subformat<T>(T value) => new Subformat<T>(value);
    }

    // A part of a string written as a format argument.
    public readonly struct SubformatStringSpan : IFormattableValue
    {
        public readonly string Text;
        public readonly int Start;
        public readonly int Length;

        public SubformatStringSpan(string text) : this(text, 0, text != null ? text.Length : 0) { }

        public SubformatStringSpan(string text, int start, int length)
        {
            Text = text;
            Start = start;
            Length = length;
        }

        public void Write(FormatArgs format, StringBuilder result)
        {
            if (Length > 0) result.Append(Text, Start, Length);
        }

        public override string ToString() => Length > 0 ? Text.Substring(Start, Length) : string.Empty;
    }
}
