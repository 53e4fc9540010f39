using UnityEngine;

public partial struct GameTime
{
    // The game clock: the engine's game time (scaled, stopped while the game is paused).
    public static GameTime Now => new GameTime(Time.time);
}
