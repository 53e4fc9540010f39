/*
 * Lets the player pick one of a train's helper drones and work out where to place it.
 * RefreshModules rebuilds the callable and mining drone lists only when the train's module version
 * changes, then RefreshView shows the page of up to m_itemsInRow entries that holds the selection.
 * The selection methods step through callable drones by one item or a whole page, skipping those
 * CanActivate rejects, and each ends in SelectModule, which redraws the page. TryGetPlacement
 * needs a selected module, since it reads that module's drone for the nav mesh query.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

public class HelperDroneBaseUi : MonoBehaviour
{
    /// <summary>
    /// Preview tints: green for a valid placement, red for a failed one.
    /// </summary>
    public static readonly Color PreviewColorDefault = new Color(0f, 1f, 0f, 1f);
    public static readonly Color PreviewColorFail = new Color(1f, 0f, 0f, 1f);

    [UnityEngine.SerializeField]
    protected float m_maxDistance = 15f;

    [UnityEngine.SerializeField]
    protected float m_navMeshSearchDistance = 5f;
    
    [UnityEngine.SerializeField]
    private int m_itemsInRow = 12;

    [UnityEngine.SerializeField]
    protected ItemCollection<HelperDroneModuleUi> m_modules;

    [UnityEngine.SerializeField, NotNull]
    protected TMP_Text m_title;
    
    [UnityEngine.SerializeField] 
    private GameObject m_leftArrow;
    
    [UnityEngine.SerializeField] 
    private GameObject m_rightArrow;

    protected List<HelperDroneModuleUi> m_callableDrones = new List<HelperDroneModuleUi>(8);
    protected List<MiningDroneModule> m_miningDrones = new List<MiningDroneModule>(8);

    /// <summary>
    /// Cached train ModulesVersion; -1 makes the first RefreshModules call rebuild unless the train
    /// also reports -1.
    /// </summary>
    protected int m_moduleVersion = -1;
    protected HelperDroneModuleUi m_selectedModule;

    public TMP_Text Title => m_title;
    
    public float MaxDistance => m_maxDistance;
    public float NavMeshSearchDistance => m_navMeshSearchDistance;
    
    public HelperDroneModuleUi SelectedModule => m_selectedModule;
    public ListReader<HelperDroneModuleUi> CallableDrones => m_callableDrones;
    public ListReader<MiningDroneModule> MiningDrones => m_miningDrones;

    /// <summary>
    /// True only when a module is selected and its drone is in the Delivery or Working state.
    /// </summary>
    public bool CanCallDrone => m_selectedModule != null && m_selectedModule.Module.Drone != null && m_selectedModule.Module.Drone.CurrentState is HelperDroneState.Delivery or HelperDroneState.Working;

    protected void RefreshModules(TrainCore trainCore)
    {
        if (m_moduleVersion != trainCore.ModulesVersion)
        {
            m_moduleVersion = trainCore.ModulesVersion;
            
            m_callableDrones.Clear();
            m_miningDrones.Clear();

            foreach (PackableModule module in trainCore.Modules)
            {
                // A module that is not a Component throws InvalidCastException here.
                var moduleComponent = (Component)module;
                    
                // Only modules with a Call are selectable; a mining module is listed separately,
                // and one module can be in both lists.
                if (moduleComponent.TryGetComponent(out HelperDroneModuleUi ui) && ui.Module.Call != null)
                {
                    m_callableDrones.Add(ui);
                }

                if (moduleComponent.TryGetComponent(out MiningDroneModule miningModule))
                {
                    m_miningDrones.Add(miningModule);
                }
            }
            
            RefreshView();
        }
    }

    private void RefreshView()
    {
        if (m_leftArrow != null)
        {
            // Both arrows appear only when there is more than one page.
            m_leftArrow.SetActive(m_callableDrones.Count > m_itemsInRow);
        }
        if (m_rightArrow != null)
        {
            m_rightArrow.SetActive(m_callableDrones.Count > m_itemsInRow);
        }
        
        int selectedIndex = m_selectedModule != null
            ? m_callableDrones.IndexOf(m_selectedModule) : -1;
        // With 12 per row, selected index 13 gives page 1, and no selection (-1) is clamped to
        // page 0.
        int selectedPage = (int) Math.Truncate(Math.Max(0, selectedIndex) / (float) m_itemsInRow);
        
        using (ItemCollectionStorage.Token token = m_modules.Clear())
        {
            int start = selectedPage * m_itemsInRow;
            int end = Math.Min(start + m_itemsInRow, m_callableDrones.Count);
            
            for (int i = start; i < end; i++)
            {
                m_modules.Add(m_callableDrones[i]);
            }
        }
        
    }

    public bool CanActivate(HelperDroneModule module)
    {
        // Both conditions are required: the module must be opened and its call must report the
        // drone available.
        return module.PackableModule.IsOpened && module.Call.IsDroneAvailable;
    }
    
    public void SelectNext(bool wrap)
    {
        SelectNextItem(true, wrap);
    }

    public void SelectPrevious(bool wrap)
    { 
        SelectNextItem(false, wrap);
    }
    
    public void SelectNextPage(bool wrap)
    {
        SelectNextItem(m_itemsInRow, wrap);
    }

    public void SelectPreviousPage(bool wrap)
    { 
        SelectNextItem(-m_itemsInRow, wrap);
    }

    public void SelectNextItem(bool forward, bool wrap)
    {
        SelectNextItem(forward ? 1 : -1, wrap);
    }

    public void SelectNextItem(int step, bool wrap)
    {
        HelperDroneModuleUi selected = m_selectedModule;
        
        int currentIndex = selected != null ? m_callableDrones.IndexOf(selected) : -1;
        int count = m_callableDrones.Count;

        if (wrap)
        {
            // Wrapping example: count 5, current 3, step 1 gives start 4, so indices 4, 0, 1, 2, 3
            // are tried and the current item comes last; with count 0 the loop is skipped and the
            // selection is cleared.
            int start = count > 0 ? MathUtil.Mod(currentIndex, count) + step : 0;
            for (int i = 0, len = count; i < len; i++)
            {
                int index = MathUtil.Mod(start + i * step, count);

                HelperDroneModuleUi moduleUi = m_callableDrones[index];
                if (CanActivate(moduleUi.Module))
                {
                    SelectModule(moduleUi);
                    return;
                }
            }
            
            SelectModule(null);
        }
        else
        {
            // With no selection, a forward search starts at the first item and a backward one at
            // the last.
            if (currentIndex < 0)
            {
                currentIndex = step > 0 ? 0 : count - 1;
            }
            else
            {
                currentIndex += step;
            }
            
            // Without wrap the scan stops at either end; if nothing activatable is found the old
            // selection stays, e.g. count 5, current 4, step 1 never enters the loop.
            for (int i = currentIndex; i >= 0 && i < count; i += step)
            {
                HelperDroneModuleUi moduleUi = m_callableDrones[i];
                if (CanActivate(moduleUi.Module))
                {
                    SelectModule(moduleUi);
                    return;
                }
            }
        }
    }

    public virtual void SelectModule(HelperDroneModuleUi value)
    {
        m_selectedModule = value;
        
        RefreshView();
    }

    protected bool TryGetPlacement(Ray raycastRay, LayerMask raycastMask, Vector3 playerPosition, out VerticalPlacement placement)
    {
        Vector3 position;
        // Trigger colliders are ignored; on a miss, the point at maximum distance along the ray is
        // used instead.
        if (Physics.Raycast(raycastRay.origin, raycastRay.direction, out RaycastHit raycastHit, m_maxDistance, raycastMask, QueryTriggerInteraction.Ignore))
        {
            position = raycastHit.point;
        }
        else
        {
            position = raycastRay.origin + raycastRay.direction * m_maxDistance;
        }

        var droneModule = m_selectedModule.Module.Drone;
        // Snaps the point to the nav mesh within the search distance, using the selected drone's
        // agent type and area mask, and orients the placement along the player-to-point direction.
        if (NavMesh.SamplePosition(position, out NavMeshHit navHit, m_navMeshSearchDistance, new NavMeshQueryFilter { agentTypeID = droneModule.AgentId, areaMask = droneModule.AreaMask }))
        {
            placement = VerticalPlacement.Look(navHit.position, navHit.position - playerPosition);
            return true;
        }

        // No nav mesh point nearby means no placement.
        placement = default;
        return false;
    }
}
