/// <summary>
/// Screen manager for overlay windows; it adds nothing to its base.
/// </summary>
public class OverlayWindowManager : DorvoriaScreenManager<OverlayWindowManager>
{
}
