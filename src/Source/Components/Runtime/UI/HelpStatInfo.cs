/*
 * Copies an ItemStat's name and description into two optional text fields each time the object is
 * enabled, and also on an edit-mode button for previewing. A text field left unassigned is
 * skipped.
 */
using Rock.Unity;
using TMPro;
using UnityEngine;

public class HelpStatInfo : MonoBehaviour
{
    [NotNull][SerializeField] private ItemStat m_stat = default;
    [SerializeField] private TextMeshProUGUI m_statName = default;
    [SerializeField] private TextMeshProUGUI m_statDescription = default;

    private void OnEnable()
    {
        SetData();
    }

    private void SetData()
    {
        if (m_statName != null)
        {
            m_statName.text = m_stat.Name;
        }

        if (m_statDescription != null)
        {
            m_statDescription.text = m_stat.Description;
        }
    }

    [Button(ButtonFlags.InEditMode)]
    private void Editor_TestPreview()
    {
        SetData();
    }
}
