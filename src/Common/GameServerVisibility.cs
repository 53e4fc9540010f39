/// <summary>Who can find and join a multiplayer game (the order of the settings' dropdown).</summary>
public enum GameServerVisibility
{
    Public,
    Friends,
    InviteOnly,
}
