/// <summary>
/// The state changes of an enemy that its AiStateEvent sends over the network (voice lines, alerts).
/// </summary>
public enum AiStateEnum
{
    Spawned,
    NoEnemy,
    EnemySpotted,
    EnemyLost,
    AlertReceived,
    Flee,
    Reload,
}
