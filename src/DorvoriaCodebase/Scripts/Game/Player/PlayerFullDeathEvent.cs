/// <summary>
/// Raised on the player's events when the downed player was not revived in time and is fully dead.
/// </summary>
public struct PlayerFullDeathEvent
{
}
