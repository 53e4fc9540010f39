/*
 * Keeps a list of notification receivers and a list of playable outputs in step, so every
 * registered receiver ends up attached to every added output, whichever is added first.
 * Registering a receiver attaches it to the existing outputs, and adding an output attaches the
 * existing receivers. Removing either side detaches it from the other. The component is also its
 * own equality comparer for outputs, matching them by handle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class PlayableNotifications : MonoBehaviour, IEqualityComparer<PlayableOutput>
{
    private List<INotificationReceiver> m_receivers = new List<INotificationReceiver>();
    private List<PlayableOutput> m_outputs = new List<PlayableOutput>();
        
    public ListReader<INotificationReceiver> Receivers => m_receivers;

    public void Register(INotificationReceiver receiver)
    {
        m_receivers.Add(receiver);

        foreach (var output in m_outputs)
        {
            output.AddNotificationReceiver(receiver);
        }
    }

    public void Unregister(INotificationReceiver receiver)
    {
        // Outputs are touched only if the receiver was registered, so an unknown receiver does
        // nothing.
        if (m_receivers.Remove(receiver))
        {
            foreach (var output in m_outputs)
            {
                output.RemoveNotificationReceiver(receiver);
            }
        }
    }

    public void AddOutput(PlayableOutput output)
    {
        m_outputs.Add(output);

        // Register all receivers
        foreach (var receiver in m_receivers)
        {
            output.AddNotificationReceiver(receiver);
        }
    }

    public void RemoveOutput(PlayableOutput output)
    {
        // Matching uses this class's handle comparer; an output that is no longer valid is still
        // dropped from the list, but its receivers are not removed from it.
        if (m_outputs.Remove(output, this) && output.IsOutputValid())
        {
            foreach (var receiver in m_receivers)
            {
                output.RemoveNotificationReceiver(receiver);
            }
        }
    }
        
    bool IEqualityComparer<PlayableOutput>.Equals(PlayableOutput x, PlayableOutput y) => x.GetHandle() == y.GetHandle();
    int IEqualityComparer<PlayableOutput>.GetHashCode(PlayableOutput obj) => obj.GetHandle().GetHashCode();
}
