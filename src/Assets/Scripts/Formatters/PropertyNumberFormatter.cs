/*
 * Number formatter asset that reads a property as a float, multiplies it by Multiplier and writes
 * it into a StringBuilder through a format string, using the digit, padding and separator settings
 * set on the asset.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Formatter/Number")]
public class PropertyNumberFormatter : PropertyFormatter
{
    public int NumberDecimalDigits;
    public int NumberPadding;

    /// <summary>
    /// A new format is built on every read, so edits to the four fields apply on the next Format
    /// call.
    /// </summary>
    public System.Text.SimpleNumberFormat NumberFormat
    {
        get => new System.Text.SimpleNumberFormat(NumberDecimalDigits, NumberPadding, PadChar, NumberGroupSeparator);
    }

    /// <summary>
    /// The default of 1 leaves the value unchanged.
    /// </summary>
    public float Multiplier = 1.0f;
    public char PadChar = ' ';
    public string NumberGroupSeparator = string.Empty;

    public override void Format(PropertyValue value, string format, System.Text.StringBuilder output)
    {
        output.ConcatFormat(format.AsSpan(), value.GetValue<float>(PropertyType.Float) * Multiplier, NumberFormat);
    }
}
