/// <summary>
/// What a user sees when aiming at a usable object: usable, usable but not by them now, or disabled.
/// </summary>
public enum UseState
{
    Disabled,
    Inaccessible,
    Usable,
}
