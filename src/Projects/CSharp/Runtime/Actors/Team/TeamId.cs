/// <summary>
/// Team of an actor, one bit of a <see cref="TeamMask"/>. Player teams lie in [FirstPlayer, FirstNpc), npc teams in [FirstNpc, Count).
/// </summary>
public enum TeamId : byte
{
    None = 0,
    Neutral = 1,
    FirstPlayer = 2,
    Player1 = FirstPlayer,
    Player = Player1,
    FirstNpc = 3,
    Neutral1 = FirstNpc,
    Cog = Neutral1,
    Default = Cog,
    Count = 4,
}
