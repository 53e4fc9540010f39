/*
 * Completes when the target's health level is zero or below, and shows a destroy hint until then.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TaskDestroy : TaskScript<Health>
{
    [SerializeField, NotNull]
    TaskDescription m_destroy;

    protected override bool OnUpdateProgress(in Health args)
    {
        if (args.Level > 0f)
        {
            // Progress is the damage dealt, so a target at 0.25 health shows 0.75.
            Actions.Add(m_destroy, progress: Progress.Continuous(1f - args.Level),
                identity: args.TryGetComponent<NetworkIdentity>(out var id) ? id : null);
            
            return false;
        }

        return true;
    }
}
