/*
 * Checks whether the player stands in any of the given blast-wave safe zones and, depending on
 * Enter, asks the player to go in or get out. An optional child task must report done before the
 * enter or leave hint is added. While the child is unfinished, this task returns false without its
 * own hint. The task completes once the player's position already matches the wanted state.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class TaskEnterSafeZone : TaskScript<TaskEnterSafeZone.Arguments>
{
    [SerializeField]
    Task m_childTask;

    [SerializeField, NotNull]
    TaskDescription m_enterSafeZone;
    
    [SerializeField, NotNull]
    TaskDescription m_leaveSafeZone;

    protected override bool OnUpdateProgress(in Arguments args)
    {
        // An empty Targets array makes isSafe false, so an Enter task never completes and a leave
        // task completes at once.
        bool isSafe = IsSafe(args.Targets, QuestBehaviour.Player.transform.position);

        if (args.Enter && !isSafe)
        {
            if (m_childTask != null && !m_childTask.UpdateProgress())
                return false;
            
            Actions.Add(m_enterSafeZone, identity: args.Marker);
            return false;
        }
        else if (!args.Enter && isSafe)
        {
            if (m_childTask != null && !m_childTask.UpdateProgress())
                return false;
            
            Actions.Add(m_leaveSafeZone, identity: args.Marker);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns true on the first zone that reports the position safe, and false for an empty set.
    /// </summary>
    public bool IsSafe(ArrayReader<BlastWaveSafeZone> zones, Vector3 worldPosition)
    {
        foreach (var target in zones)
        {
            if (target.IsSafe(worldPosition))
                return true;
        }

        return false;
    }

    [Serializable]
    public struct Arguments
    {
        [NotNull] public BlastWaveSafeZone[] Targets;
        [NotNull] public NetworkIdentity Marker;
        public bool Enter;
    }
}
