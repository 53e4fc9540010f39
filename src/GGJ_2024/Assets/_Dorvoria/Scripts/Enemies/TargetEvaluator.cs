/*
 * Decides whether a candidate should replace the current target. Aggressive targets rank first,
 * then targets are ranked by the low two bits of their tags, and last by squared distance to the
 * agent.
 */
using UnityEngine;

public static class TargetEvaluator
{
    public static bool IsBetterTarget(Vector3 agentPosition, Target target, bool targetAgressive, Target newTarget, bool newTargetAggressive)
    {
        if (newTarget == null)
        {
            return false;
        }
        if (target == null)
        {
            return true;
        }

        return IsBetterTarget(agentPosition, target.transform.position, target.Flags, targetAgressive,
            newTarget.transform.position, newTarget.Flags, newTargetAggressive);
    }

    public static bool IsBetterTarget(Vector3 agentPosition, Vector3 targetPosition, TargetTags targetFlags, bool targetAggressive, 
        Vector3 newTargetPosition, TargetTags newTargetFlags, bool newTargetAggressive)
    {
        if (targetAggressive != newTargetAggressive)
        {
	        return newTargetAggressive;
        }
        
        var targetPriority = (uint)targetFlags & 3u;
        var newTargetPriority = (uint)newTargetFlags & 3u;

        if (targetPriority != newTargetPriority)
        {
            // Unsigned subtraction wraps 0 - 1 to uint.MaxValue, so priority 1 ranks best, then 2
            // and 3, and 0 last.
            return newTargetPriority - 1 < targetPriority - 1;
        }

        // On equal distance this returns false, so a tie keeps the current target.
        return (agentPosition - newTargetPosition).sqrMagnitude < (agentPosition - targetPosition).sqrMagnitude;
    }
}
