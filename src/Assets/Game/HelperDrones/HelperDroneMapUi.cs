using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Helper drone UI shown on map.
/// </summary>
public class HelperDroneMapUi : HelperDroneBaseUi
{
    /// <summary>
    /// Map containing this UI.
    /// </summary>
    [SerializeField, NotNull] private MapUi m_mapUi;

    /// <summary>
    /// UI root object.
    /// </summary>
    [SerializeField, NotNull] private GameObject m_uiRoot;
    
    /// <summary>
    /// Indicator shown whe placing drone.
    /// </summary>
    [SerializeField, NotNull] private GameObject m_dronePlacementActive;

    /// <summary>
    /// Text object showing amount of available drones format.
    /// <para>0 - number of free drones, 1 - number of total drones</para>
    /// </summary>
    [SerializeField, NotNull] private string m_availableCountFormat = "{0}/{1}";

    /// <summary>
    /// Text object showing amount of available drones.
    /// </summary>
    [SerializeField, NotNull] private TMP_Text m_availableCount;

    /// <summary>
    /// Text object showing amount of busy drones.
    /// </summary>
    [SerializeField, NotNull] private TMP_Text m_returnCount;

    /// <summary>
    /// True if drillship has any mining drones.
    /// </summary>
    public bool HasMiningDrones => TryRefreshModules() && MiningDrones.Count > 0;

    /// <summary>
    /// Train crew member component on local player.
    /// </summary>
    TrainCrewMember m_crewMember;

    /// <summary>
    /// Train core component on primary drillship.
    /// </summary>
    TrainCore m_trainCore;

    private void OnEnable()
    {
        if (TryRefreshModules() && !IsCallable(m_selectedModule))
        {
            SelectNextItem(true, false);
        }
    }

    private void Update()
    {
        UpdateUi();
    }

    /// <summary>
    /// Refresh UI state.
    /// </summary>
    private void UpdateUi()
    {
        if (m_mapUi.Surface && TryRefreshModules())
        {
            if (IsCallable(m_selectedModule))
            {
                SelectModule(null);
            }

            if (m_selectedModule != null)
            {
                Title.SetTextValue(m_selectedModule.DroneName);
            }
            else
            {
                Title.SetTextValue(string.Empty);
            }

            GetDroneCount(out int available, out int returning);
            m_availableCount.SetTextFormat(m_availableCountFormat, available, m_callableDrones.Count);
            m_returnCount.SetTextValue(returning);

            m_uiRoot.SetActive(true);
            m_dronePlacementActive.SetActive(m_selectedModule != null);
        }
        else
        {
            m_uiRoot.SetActive(false);
            m_dronePlacementActive.SetActive(false);
        }
    }

    /// <summary>
    /// Validates drone and it's module.
    /// </summary>
    /// <param name="module">Drone UI module.</param>
    /// <returns>True if a module is given and its drone cannot be called right now.</returns>
    private bool IsCallable(HelperDroneModuleUi module)
    {
        return module != null && (!m_callableDrones.Contains(module) || !CanBeCalled(module.Module));
    }

    /// <summary>
    /// Validates drone module.
    /// </summary>
    /// <param name="module">Drone module.</param>
    /// <returns>True if drone can me called right now.</returns>
    private static bool CanBeCalled(HelperDroneModule module)
    {
        return module.PackableModule.IsOpened && module.Call.IsDroneAvailable;
    }

    /// <summary>
    /// Gets amount of available and in use drones.
    /// </summary>
    /// <param name="availableCount">When method returns amount of available drones.</param>
    /// <param name="returnCount">When method returns amount of busy drones.</param>
    private void GetDroneCount(out int availableCount, out int returnCount)
    {
        returnCount = 0;
        availableCount = 0;
        foreach (HelperDroneModuleUi callable in m_callableDrones)
        {
            if (callable.Module.Drone == null)
            {
                continue;
            }

            var state = callable.Module.Drone.CurrentState;
            if (state == HelperDroneState.Deploying
                || (state == HelperDroneState.Traveling && callable.Module.Drone.HasDestination)
                || state == HelperDroneState.GoingSurface
                || state == HelperDroneState.Working)
            {
                returnCount++;
            }

            if (callable.Module.Drone.CurrentState == HelperDroneState.InBay && CanBeCalled(callable.Module))
            {
                availableCount++;
            }
        }
    }

    /// <summary>
    /// Attempts to refresh drillships and modules.
    /// </summary>
    /// <returns>True if any drillships has been found.</returns>
    private bool TryRefreshModules()
    {
        if (Player.Local.TryCacheComponent(out m_crewMember)
            && m_crewMember.PrimaryDrillship != null
            && m_crewMember.PrimaryDrillship.TryCacheComponent(out m_trainCore))
        {
            RefreshModules(m_trainCore);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Attempts to place drone in indicated position.
    /// </summary>
    /// <param name="worldPosition">Position to place drone.</param>
    /// <param name="islandLevel">Floor layer to place drone.</param>
    /// <param name="alternativeCall">Alternative call.</param>
    /// <returns>True if drone has been placed. False otherwise.</returns>
    public bool TryPlaceDrone(Vector2 worldPosition, int islandLevel, bool alternativeCall)
    {
        var layerMask = Island.Current.Levels.Levels[islandLevel].ZoneMask;

        // Create raycast ray.
        var raycastRay = new Ray(new Vector3(worldPosition.x, m_maxDistance * 0.5f, worldPosition.y), Vector3.down);
        if (CanCallDrone && TryGetPlacement(raycastRay, layerMask, m_selectedModule.Module.transform.position, out var placement))
        {
            m_selectedModule.Module.Call.RequestDrone(placement, alternativeCall);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns all drones currently working.
    /// </summary>
    public void ReturnAllDrones()
    {
        foreach (HelperDroneModuleUi module in m_callableDrones)
        {
            module.Module.Call.ReturnDrone();
        }
    }
}
