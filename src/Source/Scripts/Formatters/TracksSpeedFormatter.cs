/*
 * Formatter that shows a speed property as a ratio to DefaultTracks.UndergroundMovementSpeed,
 * scaled by Multiplier; for example, a value of 6 with a default speed of 4 and a Multiplier of 1
 * gives 1.5.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Formatter/TracksSpeed")]
public class TracksSpeedFormatter : PropertyNumberFormatter
{
    [NotNull]
    public TrainTracksItemDefinition DefaultTracks;

    public override void Format(PropertyValue value, string format, System.Text.StringBuilder output)
    {
        float speedMultiplier = value.GetValue<float>(PropertyType.Float) / DefaultTracks.UndergroundMovementSpeed;
        output.ConcatFormat(format.AsSpan(), speedMultiplier * Multiplier, NumberFormat);
    }
}
