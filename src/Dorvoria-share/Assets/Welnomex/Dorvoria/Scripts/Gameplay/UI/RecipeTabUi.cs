/*
 * Shows one recipe group as a toggle tab with a title, tooltip, icon and optional quest marker.
 * The tab panel reads and writes IsOn to track the selected group.
 */
using UnityEngine;

using TMPro;

using UnityEngine.UI;

public class RecipeTabUi : ItemElement<RecipeGroup> {
    public bool IsOn {
        get {
            return m_toggle.isOn;
        }
        set {
            m_toggle.isOn = value;
        }
    }


    [SerializeField]
    private Toggle m_toggle = null;

    [SerializeField]
    private TextMeshProUGUI m_title = null;

    [SerializeField]
    private TooltipText m_tooltip = null;

    [SerializeField]
    private Image m_icon = null;

    [SerializeField]
    private GameObject m_questMarker = null;


    private RecipeGroup m_group;


    public override void SetData(in RecipeGroup data) {
        // The tab is redrawn only when the key, name, icon or quest mark differ, so a change of
        // description alone is not shown.
        if (m_group.GroupingKey != data.GroupingKey
            || m_group.Name != data.Name
            || m_group.Icon != data.Icon
            || m_group.MarkedByQuest != data.MarkedByQuest) {
            m_group = data;

            Refresh();
        }
    }

    private void Refresh() {
        m_title.text = m_group.Name;
        m_tooltip.Text = m_group.Description;
        m_icon.sprite = m_group.Icon;

        if (m_questMarker != null) {
            m_questMarker.SetActive(m_group.MarkedByQuest);
        }
    }
}
