using System.Collections;
using System.Reflection;
using UnityEngine.Events;

// The persistent (inspector-assigned) calls of an event, as the live list the event keeps them in.
public static class UnityEventExtensions
{
    private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Entries moved between these lists move the calls between the events. An event that keeps no persistent calls
    // gives an empty list of its own.
    public static IList GetPersistentCalls(this UnityEventBase unityEvent)
    {
        var group = typeof(UnityEventBase).GetField("m_PersistentCalls", Fields)?.GetValue(unityEvent);
        return group?.GetType().GetField("m_Calls", Fields)?.GetValue(group) as IList ?? new ArrayList();
    }
}
