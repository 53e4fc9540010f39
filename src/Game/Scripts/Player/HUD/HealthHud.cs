/*
 * Each late frame, sets a progress bar to the health level returned through Getter, which by
 * default caches the local player's Health. The bar keeps its last value when the getter fails.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthHud : MonoBehaviour
{
    [SerializeField, NotNull] private Slider m_progressBar;
    public TryCacheDelegate<Health> Getter = delegate(ref Health health) { return Player.Local.TryCacheComponentSafe(ref health); };

    private Health m_health;

    private void LateUpdate()
    {
        if (Getter(ref m_health))
        {
            m_progressBar.normalizedValue = m_health.Level;
        }
    }
}
