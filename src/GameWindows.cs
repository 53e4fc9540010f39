/// <summary>
/// Looks up game windows by name in NamedAssetStorage; each property fetches its fixed name on
/// every access, Get returns the storage default when the name is missing, and TryGet also rejects
/// a stored null window.
/// </summary>
public static class GameWindows
{
    public static GameWindow Inventory => Get("Inventory");
    public static GameWindow Map => Get("Map");
    public static GameWindow Bed => Get("Bed");
    public static GameWindow Travel => Get("Travel");
    public static GameWindow Help => Get("Help");

    public static GameWindow QuestLog => Get("QuestLog");
    public static GameWindow Downed => Get("Downed");
    public static GameWindow Chair => Get("Chair");    

    public static GameWindow Get(string windowName)
    {
        return NamedAssetStorage.GetValueOrDefault<GameWindow>(windowName);
    }

    public static bool TryGet(string windowName, out GameWindow window)
    {
        return NamedAssetStorage.TryGet(windowName, out window) && window != null;
    }
}
