/*
 * Shows the drillship's temperature on a slider, plus two line markers for the redline and the
 * environment temperature. Each value is mapped to 0..1 between m_minTemp and m_maxTemp along the
 * chosen axis. The temperature component is found lazily through the UI context and dropped on
 * disable, so it is looked up again after re-enabling.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapTemperatureUi : MonoBehaviour
{
    [SerializeField]
    private bool m_horizontalMode = true;

    [NotNull, SerializeField]
    private Slider m_progress;

    [NotNull, SerializeField]
    private RectTransform m_redLine;

    [NotNull, SerializeField]
    private RectTransform m_targetLine;

    [SerializeField]
    private float m_maxTemp = 800;

    [SerializeField]
    private float m_minTemp;

    private UiContext m_context;
    private DrillshipTemperature m_train;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void OnDisable()
    {
        m_train = null;
    }

    private void Update()
    {
        if (m_train == null && m_context.Context != null)
        {
            m_train = m_context.Context.GetComponentInParent<DrillshipTemperature>();
        }

        if (m_train != null)
        {
            if (m_horizontalMode)
            {
                // InverseLerp clamps: with range 0..800, a redline of 600 gives anchor 0.75, and
                // anything above 800 pins to 1.
                m_redLine.SetAnchorX(Mathf.InverseLerp(m_minTemp, m_maxTemp, m_train.Redline));
                m_targetLine.SetAnchorX(Mathf.InverseLerp(m_minTemp, m_maxTemp, m_train.EnvironmentTemperature));
            }
            else
            {
                m_redLine.SetAnchorY(Mathf.InverseLerp(m_minTemp, m_maxTemp, m_train.Redline));
                m_targetLine.SetAnchorY(Mathf.InverseLerp(m_minTemp, m_maxTemp, m_train.EnvironmentTemperature));
            }

            m_progress.value = Mathf.InverseLerp(m_minTemp, m_maxTemp, m_train.Temperature);
        }
    }
}
