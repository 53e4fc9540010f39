using Rock.Unity.Culling;
using UnityEngine;

/// <summary>
/// Disables the AudioSource when it is out of hearing range of the active camera
/// </summary>
public class AudioCulling : CulledBehaviour
{
    [SerializeField, NotNull]
    private AudioSource m_source;

    [SerializeField]
    private bool m_isDynamic;
    [SerializeField]
    private float m_thresholdDistance = 5f;

    private CullingHandle m_handle;

    private void Reset()
    {
        TryGetComponent(out m_source);
    }

    private void OnEnable()
    {
        // Visibility changes between max distance and max distance plus threshold
        m_handle.Update<CameraPriorityObserver>(this, transform, m_isDynamic, m_source.maxDistance, m_source.maxDistance + m_thresholdDistance, out bool isVisible);

        // Apply the initial visibility
        OnVisibilityChanged(isVisible);
    }

    private void OnDisable()
    {
        m_handle.Remove();
    }

    public override void OnVisibilityChanged(bool isVisible)
    {
        m_source.enabled = isVisible;
    }
}
