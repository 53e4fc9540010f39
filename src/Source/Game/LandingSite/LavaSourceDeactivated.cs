/*
 * Forwards the static LavaSource.Deactivated event to an inspector-assigned UnityEvent while
 * enabled, using a handler cached in Awake so the same delegate is added and removed.
 */
using UnityEngine;
using UnityEngine.Events;

public class LavaSourceDeactivated : MonoBehaviour
{
    [SerializeField]
    UnityEvent<LavaSource> m_deactivated = default;

    private System.Action<LavaSource> m_deactivatedHandler;

    private void Awake()
    {
        m_deactivatedHandler = source =>
        {
            m_deactivated.Invoke(source);
        };
    }

    private void OnEnable()
    {
        LavaSource.Deactivated += m_deactivatedHandler;
    }

    private void OnDisable()
    {
        LavaSource.Deactivated -= m_deactivatedHandler;
    }
}
