/*
 * Drives the hull slider from the train's scaled HP level. The TrainRuntime is looked up lazily
 * from the UI context's parents and dropped on disable, so a re-enabled panel picks up whatever
 * train the context then points to.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapHullUi : MonoBehaviour
{
    [NotNullAttribute]
    [SerializeField]
    private Slider m_progress;

    private UiContext m_context;
    private TrainRuntime m_runtime;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void OnDisable()
    {
        m_runtime = null;
    }

    private void Update()
    {
        if (m_runtime == null && m_context.Context != null)
        {
            m_runtime = m_context.Context.GetComponentInParent<TrainRuntime>();
        }

        if (m_runtime != null)
        {
            m_progress.value = m_runtime.ScaledHpLevel;
        }
    }

    private void SetAnchor(RectTransform transform, float y)
    {
        transform.anchorMin = new Vector2(transform.anchorMin.x, y);
        transform.anchorMax = new Vector2(transform.anchorMax.x, y);
    }
}
