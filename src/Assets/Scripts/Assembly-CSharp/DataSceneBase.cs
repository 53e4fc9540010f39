/// <summary>What a saved game holds besides the objects: the scene, the game version it was saved with and the settings.</summary>
public class DataSceneBase : Data
{
    public string Scene;
    /// <summary>
    /// Game version the save was written with, as a string.
    /// </summary>
    public string Version;
    public DataSettings Settings;
    /// <summary>Streaming asset shown behind the loading screen.</summary>
    public string Background;
    public string DebugInfo;
}
