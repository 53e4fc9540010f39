/*
 * Drives the new-game setup through two dropdowns. The areas dropdown is built in m_areas order,
 * so its value indexes m_areas directly. AreaChanged rebuilds the drillship dropdown whenever the
 * area changes, the view refreshes, or custom drillships finish downloading. The selected area and
 * drillship feed CreateGameStartSettings and SaveSettings. When an area has no usable drillship
 * option, the start button is disabled and the no-start text is shown.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StartupSettingsNewGame : StartupSettings
{
    [NotNull, SerializeField] private TMP_Dropdown m_areasDropdown;
    [SerializeField] private Button m_startButton;
    [SerializeField] private TextMeshProUGUI m_noStartText;

    [SerializeField, Tooltip("The dropdown option for when the drillship should not be changed")]
    private LocalizedString m_noDrillshipChangeOption = LocalizedString.Null;

    [SerializeField, Tooltip("The dropdown option for when there is no selectable drillship")]
    private LocalizedString m_noDrillshipAvailableOption = LocalizedString.Null;
    
    // Keep track of last selected to determine whether to set drillship to no change by default
    private AreaUIDefinition m_lastSelectedArea;

    protected override void Awake()
    {
        base.Awake();

        List<TMP_Dropdown.OptionData> elements = new List<TMP_Dropdown.OptionData>();
        
        foreach (AreaUIDefinition area in m_areas)
        {
            elements.Add(new TMP_Dropdown.OptionData(area.SettingsName));
        }

        m_areasDropdown.options = elements;
        m_areasDropdown.onValueChanged.AddListener(AreaChanged);
        m_areasDropdown.value = 0;
    }

    public override StartupGameSettings CreateGameStartSettings()
    {
        // Both fields read the same m_areas entry, picked by the areas dropdown's value.
        return new StartupGameSettings()
        {
            AreaGuid = m_areas[m_areasDropdown.value].AreaObjectGuid,
            DrillshipPath = GetSelectedDrillshipPath(),
            GameProgression = m_areas[m_areasDropdown.value].GameProgression,
        };
    }

    public override void SaveSettings(ref StartupGameSettings settings)
    {
        base.SaveSettings(ref settings);
        settings.AreaGuid = m_areas[m_areasDropdown.value].AreaObjectGuid;
        settings.GameProgression = m_areas[m_areasDropdown.value].GameProgression;
    }

    public void AreaChanged(int value)
    {
        // Guards against a dropdown value beyond m_areas, which would otherwise throw on indexing.
        if (value >= m_areas.Length)
        {
            return;
        }

        AreaUIDefinition area = m_areas[value];

        List<TMP_Dropdown.OptionData> elements = new List<TMP_Dropdown.OptionData>();

        // Areas that do not require a drillship get the no-change option at position 0, ahead of
        // the compatible files.
        if (!area.DrillshipRequired)
        {
            elements.Add(new TMP_Dropdown.OptionData(m_noDrillshipChangeOption));
        }

        foreach ((FileInfo fileInfo, HashSet<GUID> upgrades) in m_dataTrainUpgrades)
        {
            if (!area.CanBeEnteredBy(upgrades))
            {
                continue;
            }

            string fileName = Path.GetFileNameWithoutExtension(fileInfo.FullName);
            elements.Add(new TMP_Dropdown.OptionData(fileName));
        }

        // The list is empty only when the area requires a drillship and no file can enter it. A
        // placeholder is shown instead and starting is blocked. The button and text are optional
        // and null-checked.
        if (elements.Count == 0)
        {
            elements.Add(new TMP_Dropdown.OptionData(m_noDrillshipAvailableOption));
            m_drillshipsDropdown.interactable = false;
            if (m_startButton != null)
            {
                m_startButton.interactable = false;
            }

            if (m_noStartText != null)
            {
                m_noStartText.enabled = true;
            }
        }
        else
        {
            m_drillshipsDropdown.interactable = true;

            if (m_startButton != null)
            {
                m_startButton.interactable = true;
            }

            if (m_noStartText != null)
            {
                m_noStartText.enabled = false;
            }
        }

        m_drillshipsDropdown.options = elements;
        // If area is changed, drillship resets.
        if (m_lastSelectedArea != area)
        {
            m_drillshipsDropdown.value = 0;
        }
        // Recorded after the comparison so the next call can tell an area change from a refresh,
        // which keeps the current index.
        m_lastSelectedArea = area;
    }

    public override void OnCustomDrillshipsDownloaded()
    {
        base.OnCustomDrillshipsDownloaded();
        // Rebuilds the drillship list for the current area so newly downloaded files appear.
        AreaChanged(m_areasDropdown.value);
    }

    public override void Refresh()
    {
        base.Refresh();
        AreaChanged(m_areasDropdown.value);
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_noDrillshipAvailableOption);
        handler.Process(ref m_noDrillshipChangeOption);
    }
}
