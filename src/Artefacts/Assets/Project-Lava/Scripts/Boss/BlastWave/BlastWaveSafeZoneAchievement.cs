/*
 * Completes an achievement for every safe zone holding the local player when the island leaves its
 * eruption state. The static constructor subscribes once for the whole type and never
 * unsubscribes, and the handler loops over all tracked instances.
 */
using UnityEngine;

public class BlastWaveSafeZoneAchievement : TrackingBehaviour<BlastWaveSafeZoneAchievement>
{
    [NotNull]
    [SerializeField]
    private BlastWaveSafeZone m_safeZone;
    [NotNull]
    [SerializeField]
    private string m_achievementId = string.Empty;

    static BlastWaveSafeZoneAchievement()
    {
        Island.StateChanged += OnStateChanged;
    }

    private static void OnStateChanged(Island obj)
    {
        if (Player.Local != null)
        {
            if (obj.PreviousState == obj.EruptionState)
            {
                foreach (var instance in Instances)
                {
                    if (instance.m_safeZone.IsSafe(Player.Local.transform.position))
                    {
                        // An id missing from Achievements.Lookup is only logged, so the remaining
                        // instances are still checked.
                        if (Achievements.Lookup.TryGetValue(instance.m_achievementId, out var achievement))
                        {
                            achievement.SetCompleted();
                        }
                        else
                        {
                            Debug.LogError("Achievement not found: " + instance.m_achievementId);
                        }
                    }
                }
            }
        }
    }
}
