/*
 * Quest step that completes once the given packable module is opened. Until then it returns false,
 * and it first waits on the facility-operational precondition.
 */
using UnityEngine;

public class TaskDeploy : TaskScript<PackableModule>
{
    [SerializeField, NotNull]
    TaskDescription m_deployAction;

    protected override bool OnUpdateProgress(in PackableModule args)
    {
        if (!DorvoriaQuestContext.SceneBinding.Preconditions.UpdateProgress(Precondition.FacilityOperational))
            return false;
        
        if (!args.IsOpened)
        {
            var item = args.TryGetComponentSafe<GridModule>().Item;
            // The deploy hint names the module's grid item, shows false progress and targets the
            // module's network identity.
            Actions.Add(m_deployAction, item, Progress.False, args.netIdentity);
            return false;
        }

        return true;
    }
}
