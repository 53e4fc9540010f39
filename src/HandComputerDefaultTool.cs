/*
 * Adds the hand computer as a default toolbar tool while the crew member's primary drillship
 * reports m_upgrades as installed, and removes it when no drillship core is found. Update
 * re-checks only when the cached core changes or its upgrade Version moves, so the toolbar is not
 * touched every frame.
 */
using UnityEngine;

public class HandComputerDefaultTool : MonoBehaviour
{
    [SerializeField, NotNull]
    private ToolbarInput m_toolbarInput;
    [SerializeField, NotNull, Tooltip("Required drillship upgrades")]
    private ItemDefinition[] m_upgrades = EmptyArray<ItemDefinition>.Value;
    [SerializeField, NotNull]
    private TrainCrewMember m_crewMember;

    private TrainCore m_core;
    /// <summary>
    /// Upgrade version last applied; compared with the core's current Version each frame.
    /// </summary>
    private int m_version = -1;

    public TrainCore Core => m_core;

    public TrainUpgrades Upgrades => m_core.Upgrades;

    private void Update()
    {
        TrainCore old = m_core;
        if (!m_crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_core))
        {
            SetHandComputer(false);
        }
        //Only update if core changed or version has changed
        else if (old != m_core || m_version != m_core.Upgrades.Version)
        {
            SetHandComputer(m_core.Upgrades.IsInstalled(m_upgrades));
            m_version = m_core.Upgrades.Version;
        }
    }

    private void SetHandComputer(bool enabled)
    {
        if (enabled)
        {
            m_toolbarInput.Tools.AddDefaultTool(m_toolbarInput.HandComputerItem);
        }
        else
        {
            m_toolbarInput.Tools.RemoveDefaultTool(m_toolbarInput.HandComputerItem);
        }
    }
}
