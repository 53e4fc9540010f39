/*
 * Fills a deposit panel with the ore name, ore icon and yield. Each output is optional and skipped
 * when unassigned.
 */
using TMPro;
using UnityEngine;

public class DepositDetailsUi : DetailsUi<IDeposit>
{
    [SerializeField] protected TMP_Text m_title = null;
    [SerializeField] protected SpriteRenderer m_icon = null;
    [SerializeField] protected TMP_Text m_amountText = null;

    protected override void UpdateUi(IDeposit target, ToolInput input)
    {
        if (m_title != null) {
            m_title.text = target.Ore.Name;
        }

        if (m_icon) {
            m_icon.sprite = target.Ore.Icon;
        }

        if (m_amountText) {
            m_amountText.SetTextValue(target.Yield);
        }
    }
}
