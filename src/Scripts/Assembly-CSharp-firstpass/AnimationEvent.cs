/*
 * Lets an animation event call OnEvent with an index, which invokes the UnityEvent configured at
 * that position in the list.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent[] m_events = EmptyArray<UnityEvent>.Value;

    public void OnEvent(int eventIndex)
    {
        m_events.At(eventIndex)?.Invoke();
    }
}
