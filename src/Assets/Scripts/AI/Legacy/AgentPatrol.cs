/*
 * Stores the patrol path in a brain variable named by m_patrolPathParameter and saves and loads it
 * as a reference through persistence.
 */
using UnityEngine;

public class AgentPatrol : MonoBehaviour, IPersistentBehaviourLateLoad<DataPatrolPath>
{
    [SerializeField] private BrainComponent m_brain;
    [SerializeField] private string m_patrolPathParameter = "Path";

    [Display(ColorPalette.Steel)]
    public PatrolPath Path
    {
        get
        {
            // Returns null when there is no brain, the variable is missing, or its value is not a
            // PatrolPath.
            if (m_brain != null && m_brain.Instance.TryGetVariable(m_patrolPathParameter, out var node, out var storage))
            {
                return storage.BoxedValue as PatrolPath;
            }
            return null;
        }
        set
        {
            // The set is silently skipped under the same conditions that make the getter return
            // null.
            if (m_brain != null && m_brain.Instance.TryGetVariable(m_patrolPathParameter, out var node, out var storage))
            {
                storage.BoxedValue = value;
            }
        } 
    }

    void IPersistentBehaviourBase<DataPatrolPath>.Save(DataPatrolPath data)
    {
        data.PatrolPath = Path.SaveReference();
    }

    void IPersistentBehaviourLateLoad<DataPatrolPath>.LateLoad(DataPatrolPath data)
    {
        // Runs in the late-load pass and resolves the saved reference back into a PatrolPath.
        Path = data.PatrolPath.LoadReference<PatrolPath>();
    }
}
