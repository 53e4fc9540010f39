/*
 * Each frame, redraws a train's slot, energy and hull bars, the energy balance texts and the
 * auto-deploy toggle. The values come from the TrainRuntime and TrainCore above the UiContext's
 * Context object. With no context or train, the bars and texts fall back to zeros and the toggle
 * to on. Changing the toggle sets AutoDeployModules on whichever runtime is found at that moment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CoreStatsUi : MonoBehaviour
{
    private UiContext m_context;
    private const string m_plusFormat = "<color=#3F8D00> +{0}{1} </color>";
    private const string m_minusFormat = "<color=#AD0000> -{0}{1} </color>";

    [SerializeField] private Image m_slotBar;
    [SerializeField] private Image m_energyBar;
    [SerializeField] private TextMeshProUGUI m_balanceMain;
    [SerializeField] private TextMeshProUGUI m_balanceMinus;
    [SerializeField] private TextMeshProUGUI m_balancePlus;
    [SerializeField] private Image m_hullBar;
    [SerializeField] private Toggle m_autoDeploy;

    /// <summary>
    /// Looked up on every access by walking up from the context object; RefreshStats reads it once
    /// per refresh into a local.
    /// </summary>
    public TrainRuntime Runtime
    {
        get
        {
            if (m_context != null && m_context.Context != null)
            {
                return m_context.Context.GetComponentInParent<TrainRuntime>();
            }

            return null;
        }
    }
        
    public TrainCore Core
    {
        get
        {
            if (m_context != null && m_context.Context != null)
            {
                return m_context.Context.GetComponentInParent<TrainCore>();
            }

            return null;
        }
    }
        
    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();

        m_autoDeploy.onValueChanged.AddListener(value =>
        {
            if (Runtime != null)
            {
                Runtime.AutoDeployModules = value;
            }
        });
    }

    private void OnEnable()
    {
        RefreshStats();
    }

    private void Update()
    {
        RefreshStats();
    }

    private void RefreshStats()
    {
        TrainRuntime runtime = Runtime;
        TrainCore core = Core;
            
        // Used slots come from the core, while the maximum comes from the runtime.
        SetStat(m_slotBar, core != null ? core.UsedSlotCount : 0, runtime != null ? runtime.MaxSlots : 0);
        SetStat(m_energyBar, runtime != null ? runtime.Energy : 0f, runtime != null ? runtime.MaxEnergy : 0f);
        SetStat(m_hullBar, runtime != null ? runtime.Hull : 0, runtime != null ? runtime.MaxHull : 0);

        // Example: production 12.6 and consumption 5.2 give 7.4, shown green as +7 / s. Production
        // 3 and consumption 5 give -2, shown red as -2 / s, since the sign comes from the format
        // and the number from Abs.
        int energyBalance = Mathf.RoundToInt(runtime != null ? runtime.EnergyProductionNominal - runtime.EnergyConsumptionNominal : 0f);
        string format = energyBalance >= 0 ? m_plusFormat : m_minusFormat;
        m_balanceMain.text = string.Format(format, Mathf.Abs(energyBalance), " / s");
        
        m_balanceMinus.text = string.Format(m_minusFormat, Mathf.RoundToInt(runtime != null ? runtime.EnergyConsumptionNominal : 0f), string.Empty);
        m_balancePlus.text = string.Format(m_plusFormat, Mathf.RoundToInt(runtime != null ? runtime.EnergyProductionNominal : 0f), string.Empty);

        m_autoDeploy.isOn = runtime != null ? runtime.AutoDeployModules : true;
    }

    private void SetStat(Image bar, float value, float maxValue)
    {
        // Fill is the plain ratio: hull 37.6 of 120 fills 0.31 and, if the bar has a child text,
        // shows 38 / 120.
        bar.fillAmount = value / maxValue;

        var text = bar.GetComponentInChildren<TextMeshProUGUI>();
        if (text != null)
        {
            text.text = string.Format("{0} / {1}", Mathf.RoundToInt(value), Mathf.RoundToInt(maxValue));
        }
    }
}
