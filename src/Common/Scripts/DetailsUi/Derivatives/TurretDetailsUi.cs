/*
 * Fills a turret panel with several parts. The title and icon come from an opened packable module.
 * It also shows the slot cost and net energy. The loaded ammo stats and ammo display come from the
 * weapon's reloader. Without a reloader the stats stay null, and the damage, fire rate and range
 * texts use the no-data format. A static StringBuilder is cleared each call and reused for the
 * ammo text. The three format strings are passed through localization.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class TurretDetailsUi : DetailsUi<Turret>
{
    [SerializeField] protected TMP_Text m_title = null;
    [SerializeField] protected SpriteRenderer m_icon = null;
    [SerializeField] protected TMP_Text m_slotText = null;
    [SerializeField] protected TMP_Text m_energyText = null;
    [SerializeField] protected TMP_Text m_damageText = null;
    [SerializeField] protected TMP_Text m_fireRateText = null;
    [SerializeField] protected TMP_Text m_rangeText = null;
    [SerializeField] protected SpriteRenderer m_ammoIcon = null;
    [SerializeField] protected TMP_Text m_ammoText = null;
    [SerializeField] protected LocalizedString m_fireRateFormat = "{0}/s";
    [SerializeField] protected LocalizedString m_rangeFormat = "{0}m";
    [SerializeField] protected LocalizedString m_noDataFormat = "-";
    [SerializeField] protected Color m_positiveColor = Color.green;
    [SerializeField] protected Color m_negativeColor = Color.red;
    [SerializeField] protected Color m_zeroColor = Color.white;

    protected PackableModule m_packable;
    protected EnergyConsumer m_consumer;
    protected PowerPlant m_powerPlant;

    /// <summary>
    /// Shared by every instance. This works because each UpdateUi clears it first and hands it to
    /// m_ammoText before returning.
    /// </summary>
    static StringBuilder m_tmpAmmoDisplay = new StringBuilder(16);

    protected override void UpdateUi(Turret target, ToolInput input)
    {
        int slots = 0;
        float energy = 0f;

        // Defaults used when there is no opened packable module: an empty title and no icon.
        string title = string.Empty;
        Sprite icon = null;
        ItemDefinition ammoType = null;
        AmmoStats? stats = null;
        m_tmpAmmoDisplay.Clear();

        // Needs both a weapon and a reloader. Otherwise ammoType stays null and the builder stays
        // empty, so the ammo text and icon are cleared.
        if (target.Weapon != null && target.Weapon.Reloader != null) {
            target.Weapon.Reloader.GetAmmoDisplay(out ammoType, m_tmpAmmoDisplay);
            stats = target.Weapon.Reloader.LoadedAmmo;
        }

        if (target.TryCacheComponent(ref m_packable) && m_packable.IsOpened) {
            slots = -m_packable.CoreSlotCount;

            title = m_packable.Module.Name;
            icon = m_packable.Module.Icon;
        }

        if (target.TryCacheComponent(ref m_consumer)) {
            energy -= m_consumer.CurrentConsumptionPerSecond;
        }

        if (target.TryCacheComponent(ref m_powerPlant)) {
            energy += m_powerPlant.CurrentProductionPerSecond;
        }

        if (m_title != null) {
            m_title.text = title;
        }

        if (m_icon != null) {
            m_icon.sprite = icon;
        }

        if (m_slotText != null) {
            m_slotText.SetTextValue(slots);

            SetTextColor(m_slotText, slots);
        }

        if (m_energyText != null) {
            m_energyText.SetTextValue(energy);

            SetTextColor(m_energyText, energy);
        }

        if (m_damageText != null) {
            // Without stats, GetValueOrDefault supplies a zeroed AmmoStats. The default no-data
            // format has no {0}, so that zero isn't displayed.
            m_damageText.SetTextFormat(stats != null ? "{0}" : (string)m_noDataFormat, stats.GetValueOrDefault().Damage);
        }

        if (m_fireRateText != null) {
            // The ternary picks a LocalizedString, which is then converted to string for the
            // format call.
            m_fireRateText.SetTextFormat((string)(stats != null ? m_fireRateFormat : m_noDataFormat), stats.GetValueOrDefault().RateOfFire);
        }

        if (m_rangeText != null) {
            m_rangeText.SetTextFormat((string)(stats != null ? m_rangeFormat : m_noDataFormat), stats.GetValueOrDefault().Range);
        }

        if (m_ammoIcon != null) {
            // The ammo icon is cleared when no ammo type is reported.
            m_ammoIcon.sprite = ammoType != null ? ammoType.Icon : null;
        }

        if (m_ammoText != null) {
            m_ammoText.SetText(m_tmpAmmoDisplay);
        }
    }

    /// <summary>
    /// Same sign-to-colour rule as ItemObjectDetailsUi: positive, negative and exact zero each get
    /// their own colour.
    /// </summary>
    protected void SetTextColor(TMP_Text text, float value)
    {
        if (value > 0f) {
            text.color = m_positiveColor;
        } else if (value < 0f) {
            text.color = m_negativeColor;
        } else {
            text.color = m_zeroColor;
        }
    }

    /// <summary>
    /// Lets the handler replace the three format strings after the base localization runs.
    /// </summary>
    protected override void Localize(LocalizationProcessor handler)
    {
        base.Localize(handler);

        handler.Process(ref m_fireRateFormat);
        handler.Process(ref m_rangeFormat);
        handler.Process(ref m_noDataFormat);
    }
}
