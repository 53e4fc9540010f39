using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Quest HUD changed event</summary>
public class QuestHudChangedEvent : MonoBehaviour
{
    [SerializeField, Tooltip("Invoked when QuestHud highlights changes")]
    private UnityEvent m_hudChanged;

    private EventHandler<QuestHud> m_handler;

    /// <summary>Called when initializing object</summary>
    private void Awake()
    {
        m_handler = delegate
        {
            m_hudChanged.Invoke();
        };
    }

    /// <summary>Called when object is activated</summary>
    private void OnEnable()
    {
        QuestHud.HighlightsChanged += m_handler;
    }

    /// <summary>Called when object is deactivated</summary>
    private void OnDisable()
    {
        QuestHud.HighlightsChanged -= m_handler;
    }
}
