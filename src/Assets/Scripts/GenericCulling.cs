/*
 * Switches a set of objects on and off by distance to the camera. While enabled it holds a culling
 * handle, and each visibility change sets every listed object's active state.
 */
using System;
using Rock.Unity.Culling;
using UnityEngine;
using CullingHandle = Rock.Unity.Culling.CullingHandle;

public class GenericCulling : CulledBehaviour
{
    [SerializeField] private float m_range = 80;
    [SerializeField] private float m_thresholdDistance = 5;
    [SerializeField] private bool m_isDynamic = true;
    [NotNull, SerializeField, Tooltip("Object deactivated when out of range")]
    private UnityEngine.Object[] m_objects = EmptyArray<UnityEngine.Object>.Value;

    CullingHandle m_handle;

    void Awake()
    {
        // With nothing to toggle, the component disables itself from the start.
        if (m_objects.Length == 0)
        {
            enabled = false;
        }
    }

    void OnEnable()
    {
        // Passes m_range and m_range + m_thresholdDistance, 80 and 85 by default. It then applies
        // the returned visibility at once, so the objects match the current state immediately.
        m_handle.Update<CameraPriorityObserver>(this, transform, m_isDynamic, m_range, m_range + m_thresholdDistance, out var visible);
        OnVisibilityChanged(visible);
    }

    void OnDisable()
    {
        m_handle.Remove();
    }

    public override void OnVisibilityChanged(bool isVisible)
    {
        m_objects.SetActive(isVisible);
    }
}
