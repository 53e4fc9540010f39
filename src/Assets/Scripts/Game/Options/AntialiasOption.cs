/// <summary>Antialiasing choices of the video options, in the order the options screen lists them; stored by value in options.json.</summary>
public enum AntialiasOption
{
    None,
    Fxaa,
    SmaaLow,
    SmaaMedium,
    SmaaHigh,
    TaaLow,
    TaaMedium,
    TaaHigh,
    TaaUltra,
}
