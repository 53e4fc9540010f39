/*
 * Server-side helpers that add to player statistics, either for one player object or for every
 * crew member of a train.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class PlayerStatExtensions
{
    public static void IncrementTrainStat(this PlayerStatDefinition stat, GameObject train, float increment = 1)
    {
        // Does nothing when the train has no TrainCrew component.
        if (train.TryGetComponentSafe(out TrainCrew trainCrew))
        {
            foreach (var member in trainCrew.Crew)
            {
                stat.Increment(member.GameObject, increment);
            }
        }
    }
    
    public static void Increment(this PlayerStatDefinition stat, GameObject player, float increment = 1)
    {
        // Stats only change on the server; elsewhere the call logs an error and leaves them
        // unchanged.
        if (!NetworkServer.active)
        {
            Debug.LogError("PlayerStatDefinition.Increment should be called only on server");
            return;
        }
        
        if (player.TryGetComponentSafe(out PlayerStats stats))
            stats.Increment(stat, increment);
    }
}
