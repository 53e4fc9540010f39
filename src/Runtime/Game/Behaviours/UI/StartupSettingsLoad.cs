/*
 * Reads the chosen save file as a JSON stream to find the player's drillship upgrades, then fills
 * the drillships dropdown with drillship files that fit them. LoadSaveFile runs when a save is
 * assigned, on Refresh, and after custom drillships finish downloading. It moves to the "Objects"
 * property and passes each "Components" property to TryFindTrainUpgradesAndCrew until the player's
 * entry turns up. The GUIDs it collects go to DrillshipSelectionUpdate. The path stored by
 * LoadSettings is used only to preselect an option on the next update.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class StartupSettingsLoad : StartupSettings
{
    [SerializeField, Tooltip("The dropdown option for when the player wants to keep their old drillship")]
    private LocalizedString m_keepDrillshipOption = LocalizedString.Null;

    [SerializeField, Tooltip("The dropdown option for when there is no selectable drillship")]
    private LocalizedString m_noDrillshipAvailableOption = LocalizedString.Null;

    [NotNull, SerializeField] private EditSaveSettingsUi m_saveSettings;
    /// <summary>
    /// Full path of the drillship file taken from loaded settings; it is compared with each listed
    /// file's FullName to preselect that file.
    /// </summary>
    private string m_selectedDrillshipPath;

    private void OnEnable()
    {
        m_saveSettings.SaveFileAssigned += LoadSaveFile;
        SubscribedItems.Changed += Refresh;
        // Refresh is subscribed before this call, so any Changed event raised here already reaches
        // this component.
        SubscribedItems.Refresh();
    }

    private void OnDisable()
    {
        m_saveSettings.SaveFileAssigned -= LoadSaveFile;
        SubscribedItems.Changed -= Refresh;
    }

    /// <summary>
    /// Scans tokens from the "Components" property name up to an EndObject at that same depth,
    /// acting only on "$type" entries. Crew and upgrades can come in either order. Upgrades seen
    /// first are kept until a crew entry confirms the player team. A crew entry seen first sets
    /// isPlayer and the scan waits for the upgrades. A non-player crew stops the scan. Returns true
    /// only for the player; otherwise guids is emptied.
    /// </summary>
    private static bool TryFindTrainUpgradesAndCrew(JsonTextReader reader, HashSet<GUID> guids)
    {
        guids.Clear();

        int objectDepth = reader.Depth;
        bool isPlayer = false;

        while (reader.ReadWithoutComments() && (reader.TokenType != JsonToken.EndObject || reader.Depth != objectDepth))
        {
            if (reader.TokenType != JsonToken.PropertyName || (string)reader.Value != "$type")
            {
                continue;
            }

            if (!reader.ReadWithoutComments() || reader.TokenType != JsonToken.String)
            {
                continue;
            }

            if (((string)reader.Value).StartsWith("DataTrainCrew"))
            {
                // Any team other than Player ends the scan, and guids is cleared below because
                // isPlayer stays false.
                if (FindTeamId(reader) != TeamId.Player)
                {
                    break;
                }

                isPlayer = true;
                if (guids.Count > 0)
                {
                    break;
                }
                continue;
            }

            if (((string)reader.Value).StartsWith("DataTrainUpgrades"))
            {
                guids.Clear();
                GetUpgrades(reader, guids);
                if (isPlayer)
                {
                    break;
                }

                continue;
            }

            // For any other $type, the reader moves on until the depth drops below where the type
            // string sat, which skips the rest of that component.
            int typeObjectDepth = reader.Depth;
            while (reader.Read() && typeObjectDepth <= reader.Depth)
            {
            }
        }

        // Drains the remaining tokens of this components object, whether or not the loop ended by
        // break, so the caller resumes reading after it.
        while (reader.ReadWithoutComments() && objectDepth < reader.Depth)
        {
        }

        if (!isPlayer)
        {
            guids.Clear();
        }

        return isPlayer;
    }

    /// <summary>
    /// Reads forward from a crew's $type value to the first "TeamId" property, skipping other
    /// property values whole. The number is narrowed to a byte before the cast. Returns TeamId.None
    /// if the stream ends first.
    /// </summary>
    private static TeamId FindTeamId(JsonTextReader reader)
    {
        while (reader.ReadWithoutComments())
        {
            if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "TeamId")
            {
                reader.ReadWithoutComments();
                return (TeamId)(byte)Convert.ToInt32(reader.Value);
            }

            reader.Skip();
        }

        return TeamId.None;
    }

    private void LoadSaveFile()
    {
        SavedGame save = m_saveSettings.SavedGame;

        // A missing save, path or file leaves the dropdown as it is.
        if (save == null || save.Path == null || !File.Exists(save.Path))
        {
            return;
        }

        try
        {
            using StreamReader streamReader = new StreamReader(save.Path);
            using JsonTextReader reader = new JsonTextReader(streamReader);

            // This while loop just finds the object in the save which holds the components which holds the train crew and train upgrades
            while (reader.ReadWithoutComments())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }

                if ((string)reader.Value == "Objects")
                {
                    break;
                }

                reader.Skip();
            }

            // If no player components are found, guids ends empty and the update shows the
            // no-drillship option.
            HashSet<GUID> guids = new HashSet<GUID>();

            while (reader.ReadWithoutComments())
            {
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    continue;
                }

                if ((string)reader.Value != "Components")
                {
                    continue;
                }

                // Stops at the first components object that holds the player crew.
                if (TryFindTrainUpgradesAndCrew(reader, guids))
                {
                    break;
                }
            }

            DrillshipSelectionUpdate(guids);
        }
        catch (Exception exception)
        {
            // Any read or parse failure lands here; it is logged and the dropdown is not updated.
            Debug.LogException(exception);
        }
    }

    /// <summary>
    /// Returns the last area in m_areas order that these upgrades can enter, or null when none can.
    /// </summary>
    private AreaUIDefinition FindFurthestAreaDrillshipCanEnter(HashSet<GUID> requiredUpgrades)
    {
        AreaUIDefinition area = null;
        foreach (AreaUIDefinition item in m_areas)
        {
            if (item.CanBeEnteredBy(requiredUpgrades))
            {
                area = item;
            }
        }

        return area;
    }

    /// <summary>
    /// With upgrades known, option 0 keeps the save's drillship and each compatible file follows
    /// it. The counter i tracks listed files, so the i-th file sits at dropdown position i.
    /// Example: files A and B pass and the stored path is B's, so index becomes 2; with no match,
    /// index stays 0. With no upgrades, the dropdown holds one disabled placeholder.
    /// </summary>
    public void DrillshipSelectionUpdate(HashSet<GUID> requiredUpgrades)
    {
        List<TMP_Dropdown.OptionData> elements = new List<TMP_Dropdown.OptionData>();

        int index = 0;
        int i = 0;

        if (requiredUpgrades.Count > 0)
        {
            m_drillshipsDropdown.interactable = true;
            elements.Add(new TMP_Dropdown.OptionData(m_keepDrillshipOption));

            AreaUIDefinition area = FindFurthestAreaDrillshipCanEnter(requiredUpgrades);

            foreach ((FileInfo fileInfo, HashSet<GUID> upgrades) in m_dataTrainUpgrades)
            {
                // Only files whose upgrades can enter the furthest area the save's drillship
                // reaches are offered.
                if (!area.CanBeEnteredBy(upgrades))
                {
                    continue;
                }

                string fileName = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                elements.Add(new TMP_Dropdown.OptionData(fileName));

                i++;

                if (m_selectedDrillshipPath != null && m_selectedDrillshipPath == fileInfo.FullName)
                {
                    index = i;
                }
            }
        }
        else
        {
            m_drillshipsDropdown.interactable = false;
            elements.Add(new TMP_Dropdown.OptionData(m_noDrillshipAvailableOption));
        }

        m_drillshipsDropdown.options = elements;
        m_drillshipsDropdown.value = index;
    }

    public override void OnCustomDrillshipsDownloaded()
    {
        base.OnCustomDrillshipsDownloaded();
        LoadSaveFile();
    }

    public override void Refresh()
    {
        base.Refresh();
        LoadSaveFile();
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_noDrillshipAvailableOption);
        handler.Process(ref m_keepDrillshipOption);
    }

    public override void LoadSettings(StartupGameSettings settings)
    {
        base.LoadSettings(settings);
        // Only stored here; the dropdown shows it on the next LoadSaveFile.
        m_selectedDrillshipPath = settings.DrillshipPath;
    }
}
