/*
 * Adds one destroy hint for each listed wagon module still above zero health. It completes only
 * when no such module remains.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TaskDestroyModules : TaskScript<Train>
{
    [SerializeField, NotNull]
    ItemDefinition[] m_modules;

    [SerializeField, NotNull]
    TaskDescription m_destroy;

    protected override bool OnUpdateProgress(in Train args)
    {
        // Live targets are counted rather than returned early, so every one of them gets its own
        // hint.
        int unfinished = 0;
        
        foreach (var module in args.Wagons.GetModules())
        {
            if (m_modules.Contains(module.Item) && module.TryGetComponent<Health>(out var health) && health.Level > 0f)
            {
                // A module at 0.4 health shows progress 0.6.
                Actions.Add(m_destroy, module.Item, progress: Progress.Continuous(1f - health.Level),
                    identity: health.TryGetComponent<NetworkIdentity>(out var id) ? id : null);
                
                unfinished++;
            }
        }
        
        return unfinished == 0;
    }
}
