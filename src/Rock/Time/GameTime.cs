/*
 * Wraps a float count of seconds so game moments can be shifted by seconds, compared and used as
 * keys.
 */
using System;

// A moment of the game's clock in seconds (see GameTime.Now); saved with the game state.
[Serializable]
public partial struct GameTime : IEquatable<GameTime>, IComparable<GameTime>
{
    /// <summary>
    /// The extremes of float, usable as a moment before everything and one after everything.
    /// </summary>
    public static readonly GameTime MinValue = new GameTime { Value = float.MinValue };
    public static readonly GameTime MaxValue = new GameTime { Value = float.MaxValue };

    public float Value;

    public GameTime(float value) { Value = value; }

    public static GameTime operator +(GameTime time, float seconds) => new GameTime(time.Value + seconds);
    public static GameTime operator -(GameTime time, float seconds) => new GameTime(time.Value - seconds);
    /// <summary>
    /// The difference of two moments is plain seconds: new GameTime(12.5f) - new GameTime(10f)
    /// gives 2.5f.
    /// </summary>
    public static float operator -(GameTime a, GameTime b) => a.Value - b.Value;

    public bool Equals(GameTime other) => Value == other.Value;
    public override bool Equals(object obj) => obj is GameTime other && Equals(other);
    public override int GetHashCode() => Value.GetHashCode();
    public int CompareTo(GameTime other) => Value.CompareTo(other.Value);
}
