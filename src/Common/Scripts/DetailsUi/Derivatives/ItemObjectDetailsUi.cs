/*
 * Shows an item object's name, icon, slot cost, net energy and production points per factory type.
 * Optional modules are looked up on the target and cached in fields between calls. Energy is
 * production minus consumption. Points go only to the entry matching the production module's
 * factory type, and the other entries show 0. Slot and energy texts are coloured by sign.
 */
using System;
using TMPro;
using UnityEngine;

public class ItemObjectDetailsUi : DetailsUi<ItemObject>
{
    /// <summary>
    /// Pairs a factory type with the text that shows points for that type.
    /// </summary>
    [Serializable]
    public struct FactoryInfo
    {
        [NotNull]
        public FactoryType FactoryType;

        [NotNull]
        public TMP_Text PointText;
    }

    [SerializeField] protected TMP_Text m_title = null;
    [SerializeField] protected SpriteRenderer m_icon = null;
    [SerializeField] protected TMP_Text m_slotText = null;
    [SerializeField] protected TMP_Text m_energyText = null;
    [SerializeField] protected Color m_positiveColor = Color.green;
    [SerializeField] protected Color m_negativeColor = Color.red;
    [SerializeField] protected Color m_zeroColor = Color.white;
    [SerializeField] protected FactoryInfo[] m_points = EmptyArray<FactoryInfo>.Value;

    protected PackableModule m_packable;
    protected EnergyConsumer m_consumer;
    protected PowerPlant m_powerPlant;
    protected ProductionModule m_production;

    protected override void UpdateUi(ItemObject target, ToolInput input)
    {
        int slots = 0;
        int points = 0;
        FactoryType factory = null;
        float energy = 0f;

        if (target.TryCacheComponent(ref m_packable) && m_packable.IsOpened) {
            // Shown as a cost, so an opened module with CoreSlotCount 2 displays -2 in the
            // negative colour. Otherwise it shows 0.
            slots = -m_packable.CoreSlotCount;
        }

        if (target.TryCacheComponent(ref m_production)) {
            points = m_production.Points;
            factory = m_production.FactoryType;
        }

        if (target.TryCacheComponent(ref m_consumer)) {
            // Example: consumption 3 and production 5 give +2 in the positive colour. With neither
            // module, 0 shows in the zero colour.
            energy -= m_consumer.CurrentConsumptionPerSecond;
        }

        if (target.TryCacheComponent(ref m_powerPlant)) {
            energy += m_powerPlant.CurrentProductionPerSecond;
        }

        if (m_title != null) {
            m_title.text = target.Name;
        }

        if (m_icon != null) {
            m_icon.sprite = target.Icon;
        }

        if (m_slotText != null) {
            m_slotText.SetTextValue(slots);
            SetTextColor(m_slotText, slots);
        }

        if (m_energyText != null) {
            m_energyText.SetTextValue(energy);
            SetTextColor(m_energyText, energy);
        }

        foreach (var factoryInfo in m_points) {
            // Without a production module, factory stays null, so each entry with a set type shows
            // 0.
            if (factoryInfo.FactoryType == factory) {
                factoryInfo.PointText.SetTextValue(points);
            } else {
                factoryInfo.PointText.SetTextValue(0);
            }
        }
    }

    /// <summary>
    /// Positive, negative and exact zero each map to their own serialized colour.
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
}
