/*
 * Shows the local player's stamina on a progress bar, looking up the Stamina component each frame
 * until found and then keeping it.
 */
using UnityEngine;
using UnityEngine.UI;

public class StaminaHud : MonoBehaviour
{
    [SerializeField, NotNull] private Slider m_progressBar;

    [SerializeField, NotNull] private GameObject m_container;

    [SerializeField] private bool m_hideWhenFull = true;

    private Stamina m_stamina;

    private void LateUpdate()
    {
        if (m_stamina == null)
        {
            m_stamina = Player.Local.TryGetComponentSafe<Stamina>();
        }

        if (m_stamina != null)
        {
            m_progressBar.normalizedValue = m_stamina.Level;
        }


        if (m_container != null && m_hideWhenFull)
        {
            // With hiding on, the container stays visible while stamina is missing or below full,
            // and hides only at a Level of exactly 1.
            m_container.SetActive(m_stamina == null || m_stamina.Level < 1);
        }
    }
}
