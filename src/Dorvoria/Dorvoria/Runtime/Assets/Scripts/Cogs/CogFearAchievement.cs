/*
 * Counts each cog scared by the local player that was not already scared, and advances the scare
 * achievement from the previous count to the new one.
 */
using UnityEngine;

public class CogFearAchievement : EventHandlerBehaviour<FearEvent>
{

    protected override void OnEvent(FearEvent args)
    {
        if (Player.Local == args.Source && args.WasAlreadyFeared == false)
        {
            int cogsScared = Achievements.CogsScared.Increment();
            Achievements.ScareCogs.AutoProgress(cogsScared - 1, cogsScared, Achievements.ScareCogsAmount, cogsScared > 1 ? 2 : 1);
        }
    }

}
