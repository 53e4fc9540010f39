/*
 * Wraps a Stopwatch timestamp so the same type serves as a point (Now) and as a span (the
 * difference of two points, Elapsed or FromSeconds). Conversions to seconds divide by
 * Stopwatch.Frequency, so tick counts depend on the machine's timer rate.
 */
using System;
using System.Diagnostics;

// A point or a span of real time from the monotonic high-resolution clock (Stopwatch ticks); for measuring
// durations, not affected by the game's time scale or pauses.
public readonly struct TimeOffset : IEquatable<TimeOffset>, IComparable<TimeOffset>
{
    /// <summary>
    /// Zero ticks, a span of no time.
    /// </summary>
    public static readonly TimeOffset Zero = default;

    public readonly long StopwatchTicks;

    public TimeOffset(long stopwatchTicks) { StopwatchTicks = stopwatchTicks; }

    public static TimeOffset Now => new TimeOffset(Stopwatch.GetTimestamp());
    public static TimeOffset GetTimestamp() => Now;

    /// <summary>
    /// The cast truncates toward zero: at a frequency of 10,000,000 ticks per second, 0.5 s gives
    /// 5,000,000 ticks.
    /// </summary>
    public static TimeOffset FromSeconds(double seconds) => new TimeOffset((long)(seconds * Stopwatch.Frequency));

    // Time passed since this point.
    public TimeOffset Elapsed => Now - this;

    /// <summary>
    /// Divides in double, so sub-second spans keep their fraction; the float forms below round that
    /// double.
    /// </summary>
    public double Seconds => StopwatchTicks / (double)Stopwatch.Frequency;
    public double Milliseconds => Seconds * 1000.0;
    public float SecondsF => (float)Seconds;
    public float MillisecondsF => (float)Milliseconds;

    public static TimeOffset operator -(TimeOffset a, TimeOffset b) => new TimeOffset(a.StopwatchTicks - b.StopwatchTicks);
    public static bool operator ==(TimeOffset a, TimeOffset b) => a.StopwatchTicks == b.StopwatchTicks;
    public static bool operator !=(TimeOffset a, TimeOffset b) => a.StopwatchTicks != b.StopwatchTicks;
    public static bool operator <=(TimeOffset a, TimeOffset b) => a.StopwatchTicks <= b.StopwatchTicks;
    public static bool operator >=(TimeOffset a, TimeOffset b) => a.StopwatchTicks >= b.StopwatchTicks;

    public bool Equals(TimeOffset other) => StopwatchTicks == other.StopwatchTicks;
    public override bool Equals(object obj) => obj is TimeOffset other && Equals(other);
    public override int GetHashCode() => StopwatchTicks.GetHashCode();
    public int CompareTo(TimeOffset other) => StopwatchTicks.CompareTo(other.StopwatchTicks);
}
