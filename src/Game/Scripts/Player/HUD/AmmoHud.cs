/*
 * Each late frame, shows the local player's active weapon ammo as an icon and text. The container
 * is hidden when there is no player, no weapon, no ammo display or no ammo definition.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AmmoHud : MonoBehaviour
{
    [SerializeField, NotNull, Tooltip("Container, hidden when player has no weapon or weapon without ammo")]
    private GameObject m_container;

    [SerializeField, NotNull] private TextMeshProUGUI m_ammoText;

    [SerializeField, NotNull] private Image m_ammoIcon;

    private StringBuilder m_ammoTextBuilder = new(32);

    private ToolUser m_player;
    private TextHash m_hash = TextHash.MaxValue;

    private void LateUpdate()
    {
        // Cleared every frame and refilled by GetAmmoDisplay, so it holds only this frame's text.
        m_ammoTextBuilder.Clear();

        if (Player.Local.TryCacheComponentSafe(ref m_player) &&
            m_player.ActiveTool.TryCast(out Weapon wpn) &&
            wpn.GetAmmoDisplay(out ItemDefinition ammoDef, m_ammoTextBuilder) &&
            ammoDef != null)
        {
            m_container.SetActive(true);

            m_ammoIcon.sprite = ammoDef != null ? ammoDef.Icon : null;
            m_ammoIcon.enabled = m_ammoIcon.sprite != null;

            m_ammoIcon.DisableSpriteOptimizations();

            // Text goes to TextMeshPro only when HasChanged reports a hash different from the
            // stored one, so identical text is not resent every frame.
            if (m_hash.HasChanged(m_ammoTextBuilder))
            {
                m_ammoText.SetText(m_ammoTextBuilder);
            }
        }
        else
        {
            m_container.SetActive(false);
        }
    }
}
