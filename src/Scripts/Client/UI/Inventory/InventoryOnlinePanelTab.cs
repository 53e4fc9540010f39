/*
 * Switches the online cargo tab between an aggregated view and a divided per-inventory view,
 * forwarding slot and count queries to whichever is selected. The choice is kept in PlayerPrefs
 * under PlayerPrefsId, where 0 or a missing key means aggregated and 1 means divided. The view
 * buttons are interactable only once one of dividedViewUpgrades appears among the upgrade panel's
 * installed upgrades; Awake and OnEnable run that check and then reapply the view through
 * SetAggregated.
 */
using UnityEngine;
using UnityEngine.UI;


public class InventoryOnlinePanelTab : InventoryTabUi, ILocalizable
{
    public static readonly string PlayerPrefsId = "Cargo.Divided";

    [NotNull]
    [SerializeField]
    private UiContext m_context;
    [NotNull]
    [SerializeField]
    private InventoryMultiplePanelsUi m_dividedView;
    [NotNull]
    [SerializeField]
    private InventoryOnlineSlotPanelUi m_aggregatedView;
    [NotNull]
    [SerializeField]
    private InventoryShipUpgradePanelUi m_upgradeView;
    [NotNull]
    [SerializeField]
    private Button m_aggregateButton;
    [NotNull]
    [SerializeField]
    private GameObject m_aggregateButtonActive;
    [NotNull]
    [SerializeField]
    private Button m_divideButton;
    [NotNull]
    [SerializeField]
    private GameObject m_divideButtonActive;
    [NotNull]
    [SerializeField, Tooltip("at least one of these upgrades need to be installed to enable the per-module view")]
    private ItemDefinition[] dividedViewUpgrades;
    [NotNull]
    [SerializeField]
    private TooltipText m_aggregatedTooltipText;

    [SerializeField]
    [LocalizedStringFormat("{0}.aggregated.view.enabled.tooltip", "aggregated inventory view available tooltip")]
    private LocalizedString m_aggregatedEnabledTooltipString = (LocalizedString)null;

    [SerializeField]
    [LocalizedStringFormat("{0}.aggregated.view.disabled.tooltip", "aggregated invetory locked tooltip")]
    private LocalizedString m_aggregatedDisabledTooltipString = (LocalizedString)null;

    /// <summary>
    /// The view last applied by SetAggregated; ShowAggregated also requires the upgrade, and it is
    /// ShowAggregated that gets saved and toggled.
    /// </summary>
    private bool m_showAggregated = true;
    /// <summary>
    /// Once true it is never recomputed, since CheckForUpgrade only searches while it is false.
    /// </summary>
    private bool m_upgradeInstalled;

    public override InventoryTabKind TabKind => InventoryTabKind.Online;
    public GameObject InventorySource => m_context.Context;
    public override bool IsAvailable => m_showAggregated ? m_aggregatedView.IsAvailable() : m_dividedView.IsAvailable();
    public override int InventoryCount => m_showAggregated ? m_aggregatedView.InventoryCount : m_dividedView.InventoryCount;
    public int SlotCount => m_showAggregated ? m_aggregatedView.SlotCount : m_dividedView.SlotCount;
    public bool ShowAggregated => m_showAggregated && UpgradeInstalled;
    public bool UpgradeInstalled => m_upgradeInstalled;

    /// <summary>
    /// The index is ignored: every index gets the currently selected view.
    /// </summary>
    public override IInventoryView this[int inventoryIndex] => !m_showAggregated ? m_dividedView : m_aggregatedView;

    public bool TryGetSlot(int slotIndex, out InventoryItem slot)
    {
        if (!m_showAggregated)
        {
            return m_dividedView.TryGetSlot(slotIndex, out slot);
        }
        else
        {
            return m_aggregatedView.TryGetSlot(slotIndex, out slot);
        }
    }

    private void Awake()
    {
        LocalizationManager.Localize(this);
        // Each button runs SetAggregated before SavePlayerPrefs, in the order the listeners are
        // added, so the saved value reflects the new state.
        m_aggregateButton.onClick.AddListener(() => SetAggregated(true));
        m_aggregateButton.onClick.AddListener(() => SavePlayerPrefs());
        m_divideButton.onClick.AddListener(() => SetAggregated(false));
        m_divideButton.onClick.AddListener(() => SavePlayerPrefs());
        // Read before CheckForUpgrade, which reapplies the view from this value combined with the
        // upgrade state.
        m_showAggregated = PlayerPrefs.GetInt(PlayerPrefsId) == 0;
        CheckForUpgrade();
    }

    private void OnEnable()
    {
        CheckForUpgrade();
    }

    private void CheckForUpgrade()
    {
        if (!m_upgradeInstalled)
        {
            var hasUpgrades = false;
            foreach (ItemDefinition upgrade in dividedViewUpgrades)
            {
                // Stops at the first definition found among the installed upgrades; an empty
                // dividedViewUpgrades leaves the upgrade uninstalled.
                hasUpgrades |= m_upgradeView.Upgrades.Upgrades.Contains(upgrade);
                if (hasUpgrades)
                    break;
            }
            m_upgradeInstalled = hasUpgrades;
        }

        // Without the upgrade ShowAggregated is false, so this selects the divided view and the
        // next call makes both buttons non-interactable; with it, the stored choice is kept.
        SetAggregated(ShowAggregated);
        // enable again if at least one upgrade is installed
        EnableAggregatedView(m_upgradeInstalled);
    }

    public void SetAggregated(bool aggregated)
    {
        m_showAggregated = aggregated;
        m_aggregatedView.gameObject.SetActive(aggregated);
        m_dividedView.gameObject.SetActive(!aggregated);

        m_divideButtonActive.SetActive(!aggregated);
        m_aggregateButtonActive.SetActive(aggregated);
    }

    public void SavePlayerPrefs()
    {
        // Writes and calls Save only when the stored value differs, so repeated clicks on the
        // active button cause no extra write.
        if (ShowAggregated && PlayerPrefs.GetInt("Cargo.Divided") != 0)
        {
            PlayerPrefs.SetInt("Cargo.Divided", 0);
            PlayerPrefs.Save();
        }
        else if (!ShowAggregated && PlayerPrefs.GetInt("Cargo.Divided") != 1)
        {
            PlayerPrefs.SetInt("Cargo.Divided", 1);
            PlayerPrefs.Save();
        }
    }

    public void Switch()
    {
        // Toggles from ShowAggregated rather than the raw field, so without the upgrade the result
        // is always the aggregated view.
        SetAggregated(!ShowAggregated);
        SavePlayerPrefs();
    }

    /// <summary>
    /// enables/disables the <see cref="Button"/> that toggle between online inventory views <see cref="InventoryOnlinePanelTab"/>
    /// </summary>
    public void EnableAggregatedView(bool enable)
    {
        m_aggregateButton.interactable = enable;
        m_divideButton.interactable = enable;

        // display appropriate tooltip
        m_aggregatedTooltipText.Text = enable ? m_aggregatedEnabledTooltipString : m_aggregatedDisabledTooltipString;
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        // Both tooltip strings pass through the handler by reference, so EnableAggregatedView
        // later assigns the processed values.
        handler.Process(ref m_aggregatedEnabledTooltipString);
        handler.Process(ref m_aggregatedDisabledTooltipString);
    }
}
