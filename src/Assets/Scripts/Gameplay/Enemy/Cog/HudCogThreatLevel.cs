/*
 * Drives a slider from the cog threat level: on enable it subscribes to
 * CogThreatLevel.LevelChanged and shows the current level, or 0 without an instance, and it
 * unsubscribes on disable.
 */
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(1)]
public class HudCogThreatLevel : MonoBehaviour
{
    [NotNull, SerializeField] private Slider m_fill;

    private readonly System.Action<float> m_levelChangedHandler;

    public HudCogThreatLevel()
    {
        // Cached once, so OnEnable and OnDisable add and remove the same delegate.
        m_levelChangedHandler = OnLevelChanged;
    }
    
    private void OnEnable()
    {
        CogThreatLevel.LevelChanged += m_levelChangedHandler;
        OnLevelChanged(CogThreatLevel.Instance != null ? CogThreatLevel.Instance.Level : 0f);
    }
    
    private void OnDisable()
    {
        CogThreatLevel.LevelChanged -= m_levelChangedHandler;
    }

    private void OnLevelChanged(float cogThreatLevel)
    {
        m_fill.normalizedValue = cogThreatLevel;
    }
}
