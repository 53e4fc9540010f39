/*
 * Displays one ore entry. It finds the ore's tuning entry in the settings asset to set the icon
 * and background colour. It then colours the progress bar by comparing the yield with that entry's
 * thresholds. An ore with no tuning entry is shown with magenta placeholders.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapOreMarkerUi : ItemElement<(ItemDefinition, int)>
{
    [NotNull, SerializeField]
    private Image m_progressBar;

    [NotNull, SerializeField]
    private Image m_background;

    [NotNull, SerializeField]
    private Image m_oreIcon;

    [NotNull, SerializeField]
    private MapOreMarkerSettings m_oreSettings;

    private MapOreMarkerSettings.OreInfo m_currentOreInfo;

    public override void SetData(in (ItemDefinition, int) data)
    {
        SetOre(data.Item1);
        UpdateYield(data.Item2);
    }

    public void SetOre(ItemDefinition newOre)
    {
        // Skips the search when the ore is unchanged; this also makes SetOre(null) return at once
        // after placeholder values have cleared Ore.
        if (m_currentOreInfo.Ore == newOre)
        {
            return;
        }

        foreach (MapOreMarkerSettings.OreInfo oreInfo in m_oreSettings.OreInfos)
        {
            if (oreInfo.Ore == newOre)
            {
                m_currentOreInfo = oreInfo;
                ChangeOreIcon(m_currentOreInfo.Ore.Icon, m_currentOreInfo.BackgroundColor);
                return;
            }
        }

        // No tuning info found for this type of ore.
        SetDummyValues();
        return;
    }

    public void UpdateYield(int @yield)
    {
        // Thresholds come from the entry chosen by SetOre, so it must run first. Example with
        // AmountNormal 100 and AmountRich 500: yield 0 is empty, 50 poor, 300 normal, 500 or more
        // rich.
        if (@yield == 0)
        {
            m_progressBar.color = m_oreSettings.StatusColorEmpty;
            return;
        }

        if (@yield < m_currentOreInfo.AmountNormal)
        {
            m_progressBar.color = m_oreSettings.StatusColorPoor;
            return;
        }

        if (@yield < m_currentOreInfo.AmountRich)
        {
            m_progressBar.color = m_oreSettings.StatusColorNormal;
            return;
        }

        m_progressBar.color = m_oreSettings.StatusColorRich;
        return;
    }

    private void ChangeOreIcon(Sprite oreIcon, Color backgroundColor)
    {
        m_background.color = backgroundColor;
        m_oreIcon.sprite = oreIcon;
    }

    private void SetDummyValues()
    {
        m_progressBar.color = Color.magenta;
        // Only Ore is cleared, so the next SetOre with a real ore runs the search again while the
        // threshold amounts keep their earlier values.
        m_currentOreInfo.Ore = null;
        ChangeOreIcon(null, Color.magenta);
    }
}
