/// <summary>
/// Screen that opens, switches or toggles itself through the GameWindowManager singleton;
/// SwitchWindow opens another window carrying over the current top screen's use context.
/// </summary>
public class GameWindow : UiScreen
{
    public void SwitchWindow(GameWindow newWindow)
    {
        UiScreenManager<GameWindowManager>.Instance.Open(newWindow, UiScreenManager<GameWindowManager>.Instance.TopScreenContext);
    }

    public void Open(UseContext context)
    {
        UiScreenManager<GameWindowManager>.Instance.Open(this, context);
    }

    public void ToggleSingle()
    {
        UiScreenManager<GameWindowManager>.Instance.ToggleSingle(this);
    }

    public void Toggle()
    {
        UiScreenManager<GameWindowManager>.Instance.Toggle(this);
    }
}
