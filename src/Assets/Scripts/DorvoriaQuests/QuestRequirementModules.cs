using UnityEngine;

[CreateAssetMenu(menuName = "Quests/Requirement modules")]
public class QuestRequirementModules : QuestRequirement
{
    [SerializeField] private QuestModuleGroup[] m_modules = EmptyArray<QuestModuleGroup>.Value;

    public override bool IsFulfilled(QuestPlayerBinding playerBinding)
    {
        var result = true;

        //For each required module group, check if the drillship contains at least one of the modules
        foreach (var moduleSet in m_modules)
        {
            if (!playerBinding.DrillshipRuntime.ObjectItems.ContainsAnyKey(ArrayHelper.GetArrayEnumerator(moduleSet.Modules)))
            {
                QuestSceneBinding.Instance.Preconditions.EssentialsMissing.AddMissionModulesAction(moduleSet.Modules, moduleSet.MissingDescription);
                result = false;
            }
        }

        return result;
    }
}
