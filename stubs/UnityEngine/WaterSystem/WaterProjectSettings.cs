// Stand-in for the water system package's project settings asset (WaterSystem.Settings.WaterProjectSettings): the game's
// resource loader only names its type; no asset exists here, so it is never loaded.
namespace WaterSystem.Settings
{
    public class WaterProjectSettings : UnityEngine.ScriptableObject { }
}
