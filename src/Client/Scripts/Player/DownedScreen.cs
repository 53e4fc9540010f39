/*
 * Drives the downed/dead overlay from the local player's respawn component. Each frame it mirrors
 * the dying progress on a slider and swaps the downed panel for the dead panel once progress
 * reaches 1. Respawn and TestRevive are button entry points that act on the same cached component.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownedScreen : MonoBehaviour
{
    [NotNull, SerializeField] Slider m_deathProgress = null;
    [NotNull, SerializeField] GameObject m_downed = null;
    [NotNull, SerializeField] GameObject m_dead = null;
    PlayerRespawn m_respawn;

    void Update()
    {
        if (Player.Local.TryCacheComponentSafe(ref m_respawn)) {
            var progress = m_respawn.DyingProgress;
            var dead = progress >= 1f;

            m_deathProgress.normalizedValue = progress;

            m_downed.SetActive(!dead);
            m_dead.SetActive(dead);
        }
    }

    public void Respawn()
    {
        if (Player.Local.TryCacheComponentSafe(ref m_respawn)) {
            m_respawn.RequestRespawn();
        }
    }

    public void TestRevive()
    {
        if (Player.Local.TryCacheComponentSafe(ref m_respawn)) {
            m_respawn.Revive(0.5f, null);
        }
    }
}
