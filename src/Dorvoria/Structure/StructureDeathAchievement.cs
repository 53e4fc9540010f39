/// <summary>
/// On each death event, increments the destroyed-structures counter and reports achievement
/// progress from the previous count to the new one.
/// </summary>
public class StructureDeathAchievement : EventHandlerBehaviour<DeathEvent>
{
    protected override void OnEvent(DeathEvent args)
    {
        var count = Achievements.StructuresDestroyed.Increment();
        Achievements.DestoryStructures.AutoProgress(count - 1, count, Achievements.DestroyStructuresAmount);
    }
}
