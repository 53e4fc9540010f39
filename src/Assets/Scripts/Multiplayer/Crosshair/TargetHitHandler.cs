using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles target hit event.
/// It has special part for UI showing only the first event, but it can be extended to handle more events.
/// </summary>
public class TargetHitHandler : MonoBehaviour
{
    [Serializable]
    public struct Element
    {
        public TargetHitFlags WithFlags;
        public TargetHitFlags WithoutFlags;

        [Tooltip("Empty array matches any category")]
        public UiHitDefinition[] Categories;
        public UnityEvent<TargetHitEvent> Event;
    }

    [SerializeField]
    private Element[] m_elements = EmptyArray<Element>.Value;
    
    private EventCachedSubscriber<TargetHitEvent> m_targetHit;
    private ICrosshairSourceProvider m_source;
    
    public GameObject Source => m_source == null ? Player.Local : m_source.EventSource;

    private void Awake()
    {
        m_targetHit = new EventCachedSubscriber<TargetHitEvent>(OnTargetHit);
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    private void OnEnable()
    {
        m_targetHit.Subscribe(Source);
    }

    private void OnDisable()
    {
        m_targetHit.Unsubscribe();
    }

    private void Update()
    {
        m_targetHit.UpdateSubscription(Source);
    }

    private void OnTargetHit(TargetHitEvent data)
    {
        foreach (Element element in m_elements)
        {
            if (CheckFlags(data.Flags, element.WithFlags, element.WithoutFlags) && 
                (element.Categories.Length == 0 || element.Categories.Contains(data.HitEffect)))
            {
                element.Event.Invoke(data);
            }
        }
    }

    private static bool CheckFlags(TargetHitFlags flags, TargetHitFlags requiredFlags, TargetHitFlags cannotHaveFlags)
    {
        return (flags & requiredFlags) == requiredFlags && (flags & cannotHaveFlags) == 0;
    }
}
