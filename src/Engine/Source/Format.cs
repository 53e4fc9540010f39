/*
 * Writes integers in shortened form chosen by size: below 1000 as they are, below a million
 * divided by 1000, and otherwise divided by a million. MultiplesFormat writes through the thousand
 * and million patterns of the global NumberFormatDefinition. MultiplesSimpleFormat appends a k or
 * M suffix. Multiples and MultiplesSimple wrap these structs as Subformat values.
 */
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public static class Format
{
    public static NumberFormatDefinition Definition => GlobalConfig<NumberFormatDefinition>.Value;

    public readonly struct MultiplesFormat : IFormattableValue
    {
        public readonly int Value;

        public MultiplesFormat(int value)
        {
            Value = value;
        }

        public void Write(FormatArgs format, StringBuilder result)
        {
            // Negative values also take this branch because they are below 1000; 2500 goes to the
            // next branch and is passed as 2.5 to the thousand pattern.
            if (Value < 1000)
            {
                result.Concat(Value, format.DecimalPlaces, format.Padding);
            }
            else if (Value < 1000000)
            {
                result.ConcatFormat(Definition.ThousandFormat, Value / 1000d, new SimpleNumberFormat(format.DecimalPlaces, format.Padding, separator: format.ThousandSeparation ? " " : string.Empty));
            }
            else
            {
                result.ConcatFormat(Definition.MillionFormat, Value / 1000000d, new SimpleNumberFormat(format.DecimalPlaces, format.Padding, separator: format.ThousandSeparation ? " " : string.Empty));
            }
        }
    }

    public readonly struct MultiplesSimpleFormat : IFormattableValue
    {
        public readonly int Value;

        public MultiplesSimpleFormat(int value)
        {
            Value = value;
        }

        public void Write(FormatArgs format, StringBuilder result)
        {
            if (Value < 1000)
            {
                result.ConcatValue(Value, format);
            }
            else if (Value < 1000000)
            {
                // Padding is reduced by one so that the appended suffix takes that place; for
                // example, 1500000 is written as 1.5 followed by M.
                format.Padding--;
                result.ConcatValue(Value / 1000d, format);
                result.Append('k');
            }
            else
            {
                format.Padding--;
                result.ConcatValue(Value / 1000000d, format);
                result.Append('M');
            }
        }
    }

    public static Subformat<MultiplesFormat> Multiples(int value) => new MultiplesFormat(value);

    public static Subformat<MultiplesSimpleFormat> MultiplesSimple(int value) => new MultiplesSimpleFormat(value);
}
