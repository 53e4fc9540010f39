/*
 * Holds a per-player table of float statistics keyed by definition, and saves and restores it
 * through the persistence interface. A missing stat reads as zero, so increments and running
 * maximums start from zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStats : MonoBehaviour, IPersistentBehaviour<DataPlayerStats>
{
    private Dictionary<PlayerStatDefinition, float> m_stats = new Dictionary<PlayerStatDefinition, float>(16);
    
    [Display]
    public DictionaryReader<PlayerStatDefinition, float> Stats => m_stats;

    public float this[PlayerStatDefinition stat]
    {
        get => m_stats.GetValueOrDefault(stat);
        set => m_stats[stat] = value;
    }

    public void Increment(PlayerStatDefinition stat, float increment = 1)
    {
        // Dictionary keys cannot be null, so a null stat is reported and skipped instead of
        // throwing.
        if (stat == null)
        {
            Debug.LogError("Cannot increment stat, stat is null!");
            return;
        }
        
        float value = this[stat];
        this[stat] = value + increment;       
    }

    void IPersistentBehaviourBase<DataPlayerStats>.Save(DataPlayerStats data)
    {
        data.Values = m_stats.ToArray(s => new DataPlayerStats.StatValue { Stat = s.Key, Value = s.Value });
    }

    void IPersistentBehaviour<DataPlayerStats>.Load(DataPlayerStats data)
    {
        // Loading replaces the table instead of merging into it: stats absent from the save are
        // reset, and entries whose stat is null are skipped.
        m_stats.Clear();
        foreach (var stat in data.Values.OrEmpty())
        {
            if (stat.Stat != null)
            {
                m_stats[stat.Stat] = stat.Value;    
            }
        }
    }
}
