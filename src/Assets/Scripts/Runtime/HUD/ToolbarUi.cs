/*
 * Refreshes the toolbar HUD each LateUpdate. While the static Overlay is set, it shows the overlay
 * panel with its text, icon and tint. It sizes the child slots to the local player's toolbar slot
 * actions and updates the hand computer tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToolbarUi : MonoBehaviour
{
    public static ToolbarOverlayData Overlay;

    [NotNull, SerializeField] private GameObject m_overlayContainer;
    [NotNull, SerializeField] private TMP_Text m_overlayText;
    [NotNull, SerializeField] private Image m_overlayIcon;
    [NotNull, SerializeField] private RichTextStyles m_styles;
    [NotNull, SerializeField] private TooltipText m_handComputerTooltip;

    private ToolbarInput m_toolbarInput;

    public ToolbarInput ToolbarInput => m_toolbarInput;

    public void ActivateHandComputer()
    {
        m_toolbarInput.SetTool(m_toolbarInput.HandComputerItem);
    }

    private void LateUpdate()
    {
        m_overlayContainer.SetActive(Overlay != null);
        if (Overlay != null)
        {
            m_overlayText.text = Overlay.Description;
            m_overlayIcon.overrideSprite = Overlay.Icon;
            m_overlayIcon.color = Overlay.IconColor;
        }
        // No children when the local player has no ToolbarInput. ActivateHandComputer uses the
        // m_toolbarInput cached here, so it relies on a LateUpdate having found one.
        gameObject.SetChildCount(Player.Local.TryCacheComponentSafe(out m_toolbarInput) ? m_toolbarInput.SlotInputActions.Count : 0, HideFlags.DontSave);
        var handComputer = m_toolbarInput != null ? m_toolbarInput.HandComputerItem : null;
        m_handComputerTooltip.SetText(handComputer.FormatTooltip(m_styles));
    }
}
