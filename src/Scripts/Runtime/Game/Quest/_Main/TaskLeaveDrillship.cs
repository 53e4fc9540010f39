/*
 * Runs a quest step that requires the player, or the whole group when WholeGroup is set, to stay
 * beyond Distance from the drillship. While anyone is still within range, it adds a leave action
 * naming those players and returns false. Otherwise it completes, and with AlwaysAddAction it also
 * shows an already-completed stay-out text.
 */
using System;
using Rock;
using Rock.Networking;
using Rock.Serialization;
using UnityEngine;

internal class TaskLeaveDrillship : TaskScript<TaskLeaveDrillship.Arguments>
{
    [Serializable]
    public struct Arguments
    {
        public bool WholeGroup;
        public bool AlwaysAddAction;
        public float Distance;
    }

    [NotNull, SerializeField] private TaskDescription m_leaveDrillship;
    [NotNull, SerializeField] private TaskDescription m_stayOutOfDrillship;

    protected override bool OnUpdateProgress(in Arguments args)
    {
        if (TryGetPlayersInside(args, out var players))
        {
            Actions.Add(m_leaveDrillship, Progress.False, target: null, players);
            return false;
        }
        else if (args.AlwaysAddAction)
        {
            Actions.Add(m_stayOutOfDrillship, Progress.True);
        }

        return true;
    }

    private bool TryGetPlayersInside(in Arguments args, out TaskActionPlayers players)
    {
        players = default;
        if (args.WholeGroup)
        {
            // Only connected, awake players within Distance count as inside. The arguments are
            // passed in as the lambda's context instead of being captured.
            return DorvoriaQuestContext.PlayerBinding.TryGetPlayers(args, (context, player) =>
            {
                return player.IsConnectedAndAwake && DorvoriaQuestContext.PlayerBinding.Drillship.IsInProximity(player.transform.position, context.Distance);
            }, out players);
        }
        else if (DorvoriaQuestContext.PlayerBinding.Drillship.IsInProximity(DorvoriaQuestContext.PlayerBinding.Player.transform.position, args.Distance))
        {
            // In single-player mode, the action names only the bound player.
            players = new TaskActionPlayers(DorvoriaQuestContext.PlayerBinding.Player, null, null);
            return true;
        }

        return false;
    }
}
