/*
 * Invokes one UnityEvent from an array by index and ignores any index outside the array bounds.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventForward : MonoBehaviour
{
    public UnityEvent[] Events;

    public void InvokeEvent(int eventIndex)
    {
        if (eventIndex >= 0 && eventIndex < Events.Length)
        {
            Events[eventIndex].Invoke();
        }
    }
}
