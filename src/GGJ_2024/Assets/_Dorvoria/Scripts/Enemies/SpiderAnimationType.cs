/// <summary>
/// Which of the spider's surfacing (or submerging) animations is played; indexes its state lists.
/// </summary>
public enum SpiderAnimationType
{
    Normal,
}
