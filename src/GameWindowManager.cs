using UnityEngine;

public class GameWindowManager : DorvoriaScreenManager<GameWindowManager>
{
    public bool IsAnyWindowActive => TopScreen != null;

    public UseContext TopScreenContext => TopScreen.TryGetComponentSafe(out UiContext context) ? context.UseContext : null;

    public GameWindow Open(GameWindow window, UseContext context)
    {
        window = (GameWindow)GetScreen(window);
        window.gameObject.GetOrAddComponent<UiContext>().SetContext(context);
        Open(window);
        return window;
    }

    public GameWindow Open(string screenName, UseContext context)
    {
        if (FindScreenPrefab(screenName) is GameWindow window)
            return Open(window, context);
        return null;
    }

    /// <summary>
    /// Toggle the window in such a way that only a single window is active
    /// </summary>
    /// <returns>True if window was set to active</returns>
    public bool ToggleSingle(GameWindow window)
    {
        if (Close(window))
            return false;

        UseContext useContext = TopScreenContext;
        CloseAll();
        Open(window, useContext);
        return true;
    }

    /// <summary>
    /// Toggle a single window, keeping current screen open
    /// </summary>
    public bool Toggle(GameWindow window)
    {
        if (Close(window))
            return false;

        Open(window, TopScreenContext);
        return true;
    }
}
