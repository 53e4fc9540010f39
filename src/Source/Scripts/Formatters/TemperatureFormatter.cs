/*
 * Temperature formatter that reads a float property, converts it to Fahrenheit when
 * Options.Instance.Fahrenheit is set, applies Multiplier, and passes a C or F suffix to the format
 * string.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Formatter/Temperature")]
public class TemperatureFormatter : PropertyNumberFormatter
{
    public override void Format(PropertyValue value, string format, System.Text.StringBuilder output)
    {
        float temperature = value.GetValue<float>(PropertyType.Float);
        string suffix = "C";

        if (Options.Instance.Fahrenheit)
        {
            // For example, 100 becomes 100 * 9 / 5 + 32 = 212.
            temperature = (temperature * 9 / 5) + 32;
            suffix = "F";
        }

        output.ConcatFormat(format.AsSpan(), Multiplier * temperature, suffix, NumberFormat);
    }
}
