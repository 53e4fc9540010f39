/*
 * Shows a drillship's energy and core-slot figures and opens its cargo window. Update refreshes
 * production, consumption, maximum consumption and core slots every frame. The maximum is
 * recomputed only when the runtime's module version changes. Current energy is sampled on a timer
 * and drives a trend icon. The icon is hidden on disable and shown again only once a sampled
 * energy differs from the previous sample.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class DrillshipDataWindowUi : MonoBehaviour {
    [NotNull, SerializeField] private DrillshipScreenUiContext m_ui;
    [NotNull, SerializeField] private TextMeshProUGUI m_energyCurrentDataField;
    [NotNull, SerializeField] private TextMeshProUGUI m_energyIntakeDataField;
    [NotNull, SerializeField] private TextMeshProUGUI m_energyOuttakeDataField;
    [NotNull, SerializeField] private TextMeshProUGUI m_energyMaxOuttakeDataField;
    [NotNull, SerializeField] private TextMeshProUGUI m_coreSlotsDataField;
    [NotNull, SerializeField] private Image m_currentStateIcon;
    [NotNull, SerializeField] private GameWindow m_inventoryWindow;
    
    [SerializeField] private float m_energyUpdateIntervalSeconds = 2f;
    [SerializeField] private Color m_lowColor = new Color32(196, 0, 0, 255);
    [SerializeField] private Color m_highColor = Color.green;
    /// <summary>
    /// Starts at 0, so the maximum is first computed once ModulesVersion differs from 0.
    /// </summary>
    private int m_moduleVersion = 0;
    private float m_maxEnergyConsumption;
    private float m_lastEnergy;
    private float m_energyUpdateTimer;

    private void OnDisable() {
        m_currentStateIcon.enabled = false;
    }

    private void Update() {

        UpdateEnergyDataFields();
        UpdateCoreData();
        UpdateMaxEnergy();

        // With the default 2 s interval at 60 fps, energy is sampled about every 120 frames; the
        // timer resets to 0 rather than subtracting the interval, so any overshoot is dropped.
        m_energyUpdateTimer += Time.deltaTime;
        if (m_energyUpdateTimer >= m_energyUpdateIntervalSeconds) {
            
            UpdateEnergyData();
            m_energyUpdateTimer = 0;
        }
        
    }
    
    private void UpdateEnergyData() {

        if (m_ui.Runtime == null) {
            return;
        }

        var energy = m_ui.Runtime.Energy;
        // An exact float comparison: an unchanged sample leaves the text and the icon as they
        // were.
        if (m_lastEnergy == energy) {
            return;
        }

        m_energyCurrentDataField.SetTextValue(energy);
        m_currentStateIcon.enabled = true;
        // Rising energy shows the icon upright in the high colour, falling energy turns it 180° in
        // the low colour; equality never reaches here because of the early return.
        if (energy > m_lastEnergy) {
            m_currentStateIcon.color = m_highColor;
            m_currentStateIcon.transform.rotation = Quaternion.Euler(0f,0f,0f);
        } else if (energy < m_lastEnergy) {
            m_currentStateIcon.color = m_lowColor;
            m_currentStateIcon.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        }
        
        m_lastEnergy = energy;
    }

    private void UpdateEnergyDataFields() {
        
        if (m_ui.Runtime != null) {
            
            SetDataField(m_energyIntakeDataField,
                m_ui.Runtime.EnergyProductionNominal,
                m_highColor, "+");
            
            SetDataField(m_energyOuttakeDataField,
                m_ui.Runtime.EnergyConsumptionNominal,
                m_lowColor, "-");
            
            SetDataField(m_energyMaxOuttakeDataField,
                m_maxEnergyConsumption,
                m_lowColor, "-");

        }
    }

    /// <summary>
    /// Positive values get the prefix, so 3.5 with "+" shows "+3.5"; zero or negative values are
    /// shown bare but still tinted.
    /// </summary>
    private void SetDataField(TextMeshProUGUI dataField, float value, Color color, string prefix) {
        if (value > 0f) {
            dataField.SetTextFormat("{0}{1}", prefix, value);    
        }
        else {
            dataField.SetTextValue(value);
        }
        dataField.color = color;
    }

    private void UpdateMaxEnergy() {
        if (m_ui.Runtime != null && m_moduleVersion != m_ui.Runtime.ModulesVersion) {
            var energyMax = 0.0f;
            m_moduleVersion = m_ui.Runtime.ModulesVersion;
            // Modules without an EnergyConsumer add nothing to the sum.
            foreach (var pair in m_ui.Runtime.Modules) {
                if (pair.Value.TryGetComponent(out EnergyConsumer energyConsumer)) {
                    energyMax += energyConsumer.EnergyPerSecond;
                }
            }

            m_maxEnergyConsumption = energyMax;
        }
    }
    
    private void UpdateCoreData() {
        // If the drillship or its core is null, the field keeps its previous text.
        if (m_ui.Drillship != null && m_ui.Drillship.Core != null) {
            m_coreSlotsDataField.SetTextFormat("{0}/{1}",
                m_ui.Drillship.Core.UsedSlotCount,
                m_ui.Drillship.Core.SlotCapacity);    
        }
    }

    public void OpenCargo() {

        // Nothing opens unless the wagon at index 0 exists and carries a UseContext, which is
        // handed to the window manager.
        var wagon = m_ui.Drillship[0].Wagon;
        if (wagon != null && wagon.TryGetComponent(out UseContext useContext)) {
            
            UiScreenManager<GameWindowManager>.Instance.Open(m_inventoryWindow, useContext);
            
        }
    }
}
