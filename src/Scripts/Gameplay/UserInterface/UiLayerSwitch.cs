/*
 * Combines all enabled switches into one static set of active UI layers. Enabled instances are
 * kept sorted by priority. UpdateActiveLayers starts with every layer on and applies each switch's
 * hides and then shows in ascending priority, so higher priorities apply last and win. Layers
 * hidden in DevSettings are then removed, and ActiveLayersChanged fires only when the result
 * differs from before.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UiLayerSwitch : MonoBehaviour
{
    [SerializeField, EnumFlag, Tooltip("Layers to show (can be overridden by layer with higher priority)")]
    private UiLayer m_visibleLayers;
    [SerializeField, EnumFlag, Tooltip("Layers to hide (can be overridden by layer with higher priority)")]
    private UiLayer m_hiddenLayers;
    [SerializeField, Tooltip("Priority, higher value takes precedence")]
    private int m_priority;

    /// <summary>
    /// Starts with all bits set, so everything is visible before any switch is enabled.
    /// </summary>
    private static UiLayer m_activeLayers = (UiLayer)~0;
    private static List<UiLayerSwitch> m_instances = new List<UiLayerSwitch>(16);

    public UiLayer VisibleLayers => m_visibleLayers;
    public UiLayer HiddenLayers => m_hiddenLayers;
    public int Priority => m_priority;

    public static event Action<UiLayer> ActiveLayersChanged;

    public static UiLayer ActiveLayers => m_activeLayers;

    [Validate("Visible and hidden layers cannot overlap")]
    protected bool ValidateLayers => (m_visibleLayers & m_hiddenLayers) == 0;

    private void OnEnable()
    {
        m_instances.InsertSorted(this, Comparer.Instance);
        UpdateActiveLayers();
    }

    private void OnDisable()
    {
        m_instances.Remove(this);
        UpdateActiveLayers();
    }

    public void SetData(UiLayer showLayers, UiLayer hideLayers, int priority)
    {
        m_visibleLayers = showLayers;
        m_hiddenLayers = hideLayers;
        m_priority = priority;

        // Remove returns false for a disabled switch, so new data on it takes effect only when it
        // is next enabled.
        if(m_instances.Remove(this))
        {
            m_instances.InsertSorted(this, Comparer.Instance);
            UpdateActiveLayers();
        }
    }

    public static void UpdateActiveLayers()
    {
        var activeLayers = (UiLayer)~0;

        for(var i = 0; i < m_instances.Count; i++)
        {
            var instance = m_instances[i];
            // For example, switch A at priority 0 shows layer X and switch B at priority 5 hides
            // X. A sets X, then B clears it, so X ends up hidden.
            activeLayers &= ~instance.m_hiddenLayers;
            activeLayers |= instance.m_visibleLayers;
        }

        // Applied after the loop, so no switch can bring back a layer hidden in DevSettings.
        activeLayers &= ~DevSettings.Instance.HiddenUiLayers;

        if(m_activeLayers != activeLayers)
        {
            m_activeLayers = activeLayers;
            ActiveLayersChanged?.Invoke(m_activeLayers);
        }
    }

    private class Comparer : IComparer<UiLayerSwitch>
    {
        public static readonly Comparer Instance = new Comparer();

        public int Compare(UiLayerSwitch x, UiLayerSwitch y)
        {
            return x.m_priority.CompareTo(y.m_priority);
        }
    }
}
