using UnityEngine;
using UnityEngine.Networking;

public class TaskApproach : TaskScript<TaskApproach.Arguments>
{
    [System.Serializable] public struct Arguments
    {
        public NetworkIdentity Target;
        public float Distance;
        public TaskDescription Description;
        public Definition Argument0;
    }

    [SerializeField, NotNull] private TaskDescription m_approach;

    public bool UpdateProgress(NetworkIdentity target, float distance, TaskDescription customDescription = null, Definition argument0 = null)
    {
        var args = new Arguments
        {
            Target = target,
            Distance = distance,
            Description = customDescription,
            Argument0 = argument0,
        };
        return UpdateProgress(args);
    }

    protected override bool OnUpdateProgress(in Arguments args)
    {
        // A custom description replaces the default for both the marker and the action.
        var desc = args.Description != null ? args.Description : m_approach;
        var markerData = desc.GetMarker(args.Target);
        // Compares squared lengths so no square root is needed; e.g. a distance of 5 fails once
        // the squared offset exceeds 25.
        if ((QuestBehaviour.Player.transform.position - markerData.Position).sqrMagnitude > args.Distance * args.Distance)
        {
            // Returns false each frame until the player is in range, so the marked action stays
            // shown.
            Actions.Add(desc, args.Argument0, markerData: markerData);
            return false;
        }
        return true;
    }

    private void OnDrawGizmosSelected()
    {
        var arguments = GetRootArguments();
        // Draws only for a set target and positive distance, at the same marker position the task
        // checks.
        if (arguments.Target != null && arguments.Distance > 0)
            Gizmos.DrawWireSphere((arguments.Description != null ? arguments.Description : m_approach).GetMarker(arguments.Target).Position, arguments.Distance);
    }
}
