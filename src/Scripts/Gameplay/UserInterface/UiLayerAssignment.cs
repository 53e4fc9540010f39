/*
 * Shows or hides its own GameObject depending on whether its layer flags share any bit with
 * UiLayerSwitch's active layers. It re-evaluates on each change event and whenever Layer is set.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public class UiLayerAssignment : MonoBehaviour
{
    [SerializeField, Tooltip("GameObject will be active when any of the specified UI layers are active")]
    private UiLayer m_layer;

    private Action<UiLayer> m_onChanged;

    public UiLayer Layer
    {
        get { return m_layer; }
        set
        {
            m_layer = value;
            OnLayersChanged(UiLayerSwitch.ActiveLayers);
        }
    }

    private void Awake()
    {
        // Subscribes in Awake and unsubscribes in OnDestroy because the handler deactivates this
        // object and must keep listening while it is inactive. The stored delegate ensures the
        // same instance is removed.
        m_onChanged = OnLayersChanged;
        UiLayerSwitch.ActiveLayersChanged += m_onChanged;
        OnLayersChanged(UiLayerSwitch.ActiveLayers);
    }

    private void OnDestroy()
    {
        UiLayerSwitch.ActiveLayersChanged -= m_onChanged;
    }

    private void OnLayersChanged(UiLayer activeLayers)
    {
        gameObject.SetActive((m_layer & activeLayers) != 0);
    }
}
