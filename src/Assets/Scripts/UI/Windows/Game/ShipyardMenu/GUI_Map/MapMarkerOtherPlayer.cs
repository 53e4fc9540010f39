/*
 * Template item for one other player on the map. Set writes the name tooltip, the map position and
 * the facing, then shows an alive, dying or dead state taken from the player's respawn health.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMarkerOtherPlayer : MonoBehaviour, ITemplateItem<MapUi, Player>
{
	[NotNull][SerializeField] private TooltipText m_tooltip;
	[NotNull][SerializeField] private RectTransform m_rotationRoot;
	[NotNull][SerializeField] private GameObject m_alive;
	[NotNull][SerializeField] private GameObject m_dying;
	[NotNull][SerializeField] private GameObject m_dead;
	[SerializeField] private Image m_dyingProgressImage;
	[SerializeField] private bool m_dyingProgressInverse;

	private PlayerRespawn m_respawn;

	public void Set(MapUi map, Player player)
	{
		m_tooltip.Text = player.Name;

		((RectTransform)transform).anchoredPosition = map.WorldToMapSpace(player.transform.position);
		m_rotationRoot.transform.rotation = Quaternion.Euler(0, 0, Vector2.SignedAngle(Vector2.up, player.transform.forward.GetXZ()));

		if (player.TryCacheComponent(ref m_respawn))
		{
			m_alive.SetActive(!m_respawn.Health.IsDead);
			// Dying means dead but revivable, and dead means dead and not revivable, so at most
			// one state object is active.
			m_dying.SetActive(m_respawn.Health.IsDead && m_respawn.CanRevive);
			m_dead.SetActive(m_respawn.Health.IsDead && !m_respawn.CanRevive);

			if (m_dyingProgressImage != null)
			{
				// The inverse fill counts down, so a DyingProgress of 0.25 gives 0.75.
				m_dyingProgressImage.fillAmount = m_dyingProgressInverse 
					? 1f - m_respawn.DyingProgress
					: m_respawn.DyingProgress;
			}
		}
		else
		{
			m_alive.SetActive(true);
			m_dying.SetActive(false);
			m_dead.SetActive(false);
		}

	}
}
