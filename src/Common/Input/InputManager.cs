/// <summary>State the player's input sets for the whole game: whether the HUD is shown (the options' HUD switch aside).</summary>
public static class InputManager
{
    public static bool ShowHud { get; set; } = true;
}
