/*
 * Quest task for shutting down a lava source by wrecking the cranes of the cave laser device above
 * it. Each update completes once the source is inactive, shows a hidden hint in the hide island
 * state, and waits for the travel task to reach a landing site. After that it reports how many
 * cranes are no longer idle and points at the nearest idle crane or, up close, at that crane's
 * highest-priority module.
 */
using Rock;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;

public class TaskAttackSource : Task, IQuestSkipCondition
{
    [SerializeField] private float m_detailDistance = 70.0f;
    [SerializeField, NotNull] private LavaSource m_source;
    [SerializeField, NotNull] private List<LandingSite> m_sites;

    [SerializeField, NotNull] private IslandState m_hideState;

    [SerializeField, NotNull] private TaskDescription m_destroyDevice;
    [SerializeField, NotNull] private TaskDescription m_destroyCrane;
    [SerializeField, NotNull] private TaskDescription m_hidden;

    [Serializable] private struct Group
    {
        [SerializeField, NotNull] public TaskDescription Description;
        [SerializeField, NotNull, Tooltip("List of modules to target, when empty, all not-destroyed modules are considered")]
        public List<ItemDefinition> Modules;
    }

    [SerializeField] private Group[] m_groups = EmptyArray<Group>.Value;

    [SerializeField, NotNull] private TaskTravel m_taskTravel;

    /// <summary>
    /// The quest may be skipped under the same condition that completes the task: the lava source
    /// is no longer active.
    /// </summary>
    public bool SkipCondition() => !m_source.IsSourceActive;

    protected override bool OnUpdateProgress()
    {
        if(!m_source.IsSourceActive)
            return true;

        if(Island.CurrentState == m_hideState)
        {
            Actions.Add(m_hidden);
            return false;
        }

        if(!m_taskTravel.UpdateProgress(m_sites))
            return false;

        var cave = m_source.GetComponentInParent<CaveDeviceLaser>();

        var hp = 0;

        // Only idle cranes are counted and considered as targets, and progress treats the others
        // as done, so with 4 cranes of which 1 is idle the bar shows 3 of 4.
        var bestTarget = new ClosestHelper<CaveCrane>(QuestBehaviour.Player.transform.position);
        foreach(var c in cave.Cranes)
        {
            if(c.DeviceState != CraneState.Idle) continue;
            hp++;
            bestTarget.Include(c);
        }

        Actions.Add(m_destroyDevice, Progress.Discrete(cave.Cranes.Count - hp, cave.Cranes.Count));

        if(bestTarget.Result != null)
            HandleCrane(bestTarget.Result);

        return false;
    }

    private void HandleCrane(CaveCrane crane)
    {
        var rt = crane.GetComponent<TrainRuntime>();

        var progress = Progress.Discrete(rt.MaxHull - rt.Hull, rt.MaxHull);

        // Near the crane a specific module is targeted; farther away, or when no module matches a
        // group, the whole crane is targeted instead.
        if(QuestBehaviour.Player.gameObject.IsCloserThan(crane.Grid.WorldCenter, m_detailDistance)
            && FindModule(crane, out var desc, out var module))
        {
            Actions.Add(desc, progress, target: module.netIdentity);
        }
        else
        {
            Actions.Add(m_destroyCrane, progress, target: rt.netIdentity);
        }
    }

    private bool FindModule(CaveCrane crane, out TaskDescription desc, out GridModule result)
    {
        // Groups are in priority order, lower index first. A module matching a lower group resets
        // the closest search so that only that group's modules compete. For example, with groups A
        // and B, a B module followed by an A module yields the A module. With no groups the result
        // is null.
        var selectedGroup = m_groups.Length - 1;
        var selectedModule = new ClosestHelper<GridModule>(QuestBehaviour.Player.transform.position);

        foreach(var i in crane.GetModules())
        {
            for(int g = 0; g <= selectedGroup; g++)
            {
                ref readonly var group = ref m_groups[g];
                if(Contains(group.Modules, i))
                {
                    if(g < selectedGroup)
                    {
                        selectedGroup = g;
                        selectedModule = new ClosestHelper<GridModule>(selectedModule.ClosestTo);
                        desc = m_groups[g].Description;
                    }
                    selectedModule.Include(i);
                }
            }
        }

        desc = selectedGroup >= 0 ? m_groups[selectedGroup].Description : null;
        result = selectedModule.Result;
        return result != null;
    }

    /// <summary>
    /// An empty module list matches any module that has a DrillshipObjectHealth component.
    /// </summary>
    private bool Contains(List<ItemDefinition> group, GridModule module)
        => group.Contains(module.Item) || (group.Count == 0 && module.TryGetComponentSafe<DrillshipObjectHealth>(out _));
}
