/*
 * Tracks gameplay statistics for the owning player every frame until the win condition is met,
 * then evaluates end-of-game achievements once. UpdateStats adds up play time and energy produced.
 * It counts landing site changes and eruption starts by comparing against the values remembered
 * from the previous frame. It also records the highest number of power plant and cargo modules
 * seen on the primary drillship. OnEnable seeds the remembered values so the first frame does not
 * count a change.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(PlayerStats))]
public class PlayerStatsUpdate : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private PlayerStatDefinition m_playTimeStat;
    
    [NotNull]
    [SerializeField]
    private PlayerStatDefinition m_landingSitesVisitedStat;
    
    [NotNull]
    [SerializeField]
    private PlayerStatDefinition m_eruptionCountStat;

    [NotNull] 
    [SerializeField] 
    private PlayerStatDefinition m_maxPowerPlants;
    
    [NotNull]
    [SerializeField]
    private PlayerStatDefinition m_maxCargoModules;

    [NotNull]
    [SerializeField]
    private ItemDefinition[] m_powerPlantModules = EmptyArray<ItemDefinition>.Value;

    [NotNull]
    [SerializeField]
    private ItemDefinition[] m_cargoModules = EmptyArray<ItemDefinition>.Value;

    private PlayerStats m_stats;
    private LandingSite m_lastLandingSite;
    private IslandState m_lastIslandState;
    /// <summary>
    /// Set after OnZalrotec runs, so that call happens only on the first frame the win condition
    /// holds.
    /// </summary>
    private bool m_hasWon;
    
    private void OnEnable()
    {
        m_stats = GetComponent<PlayerStats>();
        m_lastLandingSite = GetCurrentLandingSite();
        m_lastIslandState = Island.CurrentState;
    }

    private void Update()
    {
        if (!LavaSource.CheckWinCondition())
        {
            UpdateStats();
        }
        else if (!m_hasWon)
        {
            OnZalrotec();
            m_hasWon = true;
        }
    }

    private void UpdateStats()
    {
        m_stats.Increment(m_playTimeStat, Time.deltaTime);
        
        var currentLandingSite = GetCurrentLandingSite();
        // Only a move between two real sites counts; going A, then no site, then B counts nothing,
        // because the null in between is remembered.
        if (m_lastLandingSite != null && currentLandingSite != null && m_lastLandingSite != currentLandingSite)
        {
            m_stats.Increment(m_landingSitesVisitedStat);
        }
        m_lastLandingSite = currentLandingSite;

        // Counts only the frame on which the island enters its eruption state, not every frame it
        // stays there.
        if (m_lastIslandState != Island.Current.EruptionState && Island.CurrentState == Island.Current.EruptionState)
        {
            m_stats.Increment(m_eruptionCountStat);
        }
        m_lastIslandState = Island.CurrentState;

        var train = gameObject.AsCrew().PrimaryDrillship;
        
        if (train.TryGetComponentSafe(out Drillship drillship))
        {
            int powerPlantCount = 0;
            int cargoCount = 0;
            foreach (var module in drillship.GetModules())
            {
                if (m_powerPlantModules.Contains(module.Item))
                {
                    ++powerPlantCount;
                }

                if (m_cargoModules.Contains(module.Item))
                {
                    ++cargoCount;
                }
            }
            
            // Keeps the largest count ever seen; an unset stat reads as zero, so a drillship that
            // never had such a module stays at zero.
            m_stats[m_maxPowerPlants] = Mathf.Max(m_stats[m_maxPowerPlants], powerPlantCount);
            m_stats[m_maxCargoModules] = Mathf.Max(m_stats[m_maxCargoModules], cargoCount);
        }

        if (train.TryGetComponentSafe(out TrainRuntime trainRuntime))
        {
            m_stats.Increment(RuntimeAssetCache<CommonStats>.Instance.EnergyProduced, trainRuntime.EnergyProduction * Time.deltaTime);
        }
    }

    private void OnZalrotec()
    {
        float time = m_stats[m_playTimeStat];

        // Achievements are only evaluated on the server, and only by the local player's instance.
        if (NetworkServer.active && Player.Local == gameObject)
        {
            if (time < 25200)
            {
                Achievements.WinFast.SetCompletedForAll();
            }

            if (m_stats[m_maxPowerPlants] <= 1)
            {
                Achievements.SinglePowerPlant.SetCompletedForAll();
            }
            
            if (m_stats[m_maxCargoModules] <= 1)
            {
                Achievements.SingleCargoModule.SetCompletedForAll();
            }
        }
        
        // Example: time 3725.4 gives hours 1, minutes 2 and seconds 5; the cast binds before the
        // division, so hours comes from integer division.
        int hours = (int)time / 3600;
        int minutes = (int)(time - hours * 3600) / 60;
        int seconds = (int)(time - hours * 3600 - minutes * 60);
        Debug.Log($"Zalrotec in {hours}:{minutes}:{seconds}, " +
                  $"time: {m_stats[m_playTimeStat]}s, " +
                  $"max power plants: {m_stats[m_maxPowerPlants]}, " +
                  $"max cargo modules: {m_stats[m_maxCargoModules]}");
    }
    
    private LandingSite GetCurrentLandingSite()
    {
        if (!gameObject.AsCrew().PrimaryDrillship.TryGetComponentSafe(out Train train))
        {
            return null;
        }
        
        return train.Location;
    }
}
