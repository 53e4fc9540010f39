/*
 * Completes once the train has no drill or the drill's health is zero or below, and shows a
 * destroy hint otherwise.
 */
using UnityEngine;

public class TaskDestroyDrill : TaskScript<Train>
{
    [SerializeField, NotNull]
    TaskDescription m_destroyDrill;

    protected override bool OnUpdateProgress(in Train args)
    {
        if (args.TryGetDrill(out var health) && health.Level > 0f)
        {
            // The logo resource is optional: without a DrillshipLogo component the hint gets a
            // null resource.
            ResourceDefinition resource = args.TryGetComponentSafe<DrillshipLogo>(out var logo) ? logo.LogoResource : null;
            Actions.Add(m_destroyDrill, resource, progress: Progress.Continuous(1f - health.Level), identity: health.netIdentity);
            
            return false;
        }

        return true;
    }
}
