/*
 * Tracks record collection for an achievement: if incomplete at startup, each SongAdded event
 * raises the stored count to the number of known songs and reports progress out of 9.
 */
using UnityEngine;

public static class PhonographAchievement
{
    public const int MaximumAmountOfRecords = 9;

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        if (!Achievements.CollectRecords.IsCompleted)
        {
            // Keep track of amount records collected
            PhonographMemory.SongAdded += SongAdded;
        }
    }

    static void SongAdded(PhonographMemory memory, PhonographSong song)
    {
        // Only increases are recorded; repeated events change nothing.
        if (Achievements.RecordsCollected.TryGetValue(out int previousAmount) && previousAmount < memory.KnownSongs.Count)
        {
            Achievements.RecordsCollected.Value = memory.KnownSongs.Count;
            Achievements.CollectRecords.AutoProgress(previousAmount, memory.KnownSongs.Count, MaximumAmountOfRecords);
        }
    }
}
