using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEnergyUi : MonoBehaviour
{
    // The UI object containing the heat ribs bar
    [NotNull]
    [SerializeField]
    private GameObject m_ribsObject;

    [NotNull]
    [SerializeField]
    private Slider m_progress;

    // Indicators for the increment of the heat ribs bar progress
    [NotNull]
    [SerializeField]
    [Tooltip("Increment indicators for the heat ribs bar")]
    private Image[] m_ribsIndicators;

    // Material used for when a heat ribs indicator is enabled
    [NotNull]
    [SerializeField]
    [Tooltip("Material for the heat ribs indicators when they're enabled")]
    private Material m_enabledRibsMaterial;

    // Text to display the train's energy level
    [NotNull]
    [SerializeField]
    private TMP_Text m_energyLevelText;

    // Text to display the train's energy consumers
    [NotNull]
    [SerializeField]
    private TMP_Text m_energyConsumersText;

    // Text to display the train's energy producers
    [NotNull]
    [SerializeField]
    private TMP_Text m_energyProducersText;

    // Format string for the energy level text
    // {0} is current energy
    // {1} is max energy
    [SerializeField]
    [Tooltip("Format string for the energy level text. {0} is current energy, {1} is max energy")]
    private string m_energyLevelFormat = "{0}/{1}";

    // Format string for the energy consumers text
    // {0} is current consumption
    [SerializeField]
    [Tooltip("Format string for the energy consumers text. {0} is current consumption")]
    private string m_energyConsumersFormat = "-{0}";

    // Format string for the energy producers text
    // {0} is current production
    [SerializeField]
    [Tooltip("Format string for the energy producers text. {0} is current production")]
    private string m_energyProducersFormat = "+{0}";

    private UiContext m_context;
    private GameObject m_cachedUiObject;
    private HeatRibsSystem m_heatRibs;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void Update()
    {
        if (m_context.Context == null)
        {
            return;
        }

        if (m_context.Context != m_cachedUiObject)
        {
            m_cachedUiObject = m_context.Context;
            m_heatRibs = m_context.Context.GetComponentInParent<HeatRibsSystem>();
        }

        if (m_heatRibs != null)
        {
            if (m_heatRibs.MaxEnergyOutput == 0.0f)
            {
                m_ribsObject.SetActive(false);
            }
            else
            {
                m_ribsObject.SetActive(true);

                int enableCount = (int)Math.Ceiling(m_heatRibs.CountdownPhase * m_ribsIndicators.Length);

                for (int i = 0; i < m_ribsIndicators.Length; i++)
                {
                    m_ribsIndicators[i].material = i < enableCount ? m_enabledRibsMaterial : null;
                }
            }

            TrainRuntime runtime = m_heatRibs.Runtime;
            m_progress.value = runtime.EnergyLevel;

            m_energyLevelText.SetTextFormat(m_energyLevelFormat, (int)runtime.Energy, (int)runtime.MaxEnergy);
            m_energyConsumersText.SetTextFormat(m_energyConsumersFormat, (int)runtime.EnergyConsumption);
            m_energyProducersText.SetTextFormat(m_energyProducersFormat, (int)runtime.EnergyProduction);
        }
    }
}
