/*
 * Describes one start area offered on the custom settings screen. It holds the shown name, the
 * quest area for the drillship, the progression level, whether a drillship is needed, and the
 * upgrade groups the drillship must cover. CanBeEnteredBy checks those groups, and Localize passes
 * the name through the localization handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AreaUIDefinition : LocalizedScriptableObject
{
    [Serializable]
    private struct UpgradeGroup
    {
        /// <summary>
        /// Any single upgrade in this array satisfies the group.
        /// </summary>
        public EditorAssetReference<ItemDefinition>[] Upgrades;
    }

    [SerializeField, Tooltip("The name that is shown to the player in the custom settings.")] 
    private LocalizedString m_name = null;

    [SerializeField, Tooltip("Guid of the QuestArea where drillship will be placed. QuestArea contains CellNodes with LandingSites.")]
    private GUID m_areaGuid = GUID.Empty; 

    [SerializeField, Tooltip("What lava source should be deactivated: " +
        "\r\n0 = no source destroyed" +
        "\r\n1,2,3 = 1,2,3 lava source destroyed" +
        "\r\n4 = everything including volcano destroyed")] 
    private int m_gameProgression = -1; // lava sources destroyed

    [SerializeField, Tooltip("Is a drillship required to be allowed to start in this area.\r\n If false, the player will start in the submarine.")] 
    private bool m_drillshipRequired = true;

    [SerializeField, Tooltip("Drillship must have at least one upgrade from each group.")]
    private List<UpgradeGroup> m_requiredUpgrades = new();

    public LocalizedString SettingsName => m_name;
    public GUID AreaObjectGuid => m_areaGuid;
    public bool DrillshipRequired => m_drillshipRequired;
    public int GameProgression => m_gameProgression;

    /// <summary>
    /// Passes only if every group shares at least one GUID with the drillship's upgrades. For
    /// example, groups {A,B} and {C} pass for upgrades {B,C} but fail for {A}. An empty group list
    /// always passes, while a group whose array is empty always fails.
    /// </summary>
    public bool CanBeEnteredBy(HashSetReader<GUID> drillshipUpgrades)
    {
        foreach (UpgradeGroup group in m_requiredUpgrades)
        {
            bool contains = false;
            foreach (EditorAssetReference<ItemDefinition> upgrade in group.Upgrades)
            {
                if(drillshipUpgrades.Contains(upgrade.Guid))
                {
                    contains = true;
                    break; 
                }
            }

            // The first unmet group ends the check, so later groups are not looked at.
            if(!contains)
                return false;
        }

        return true;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_name);
    }
}
