using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Component that allows switching NavMesh behaviors depending on the State that NavMeshAgent is in. (e.g. Swimming/Falling)
/// </summary>
public abstract class AgentMovementBehaviour : MonoBehaviour
{
    /// <summary>
    /// On which NavMesh area this behaviour applies
    /// </summary>
    [NavMeshArea, Tooltip("On which NavMesh area this behaviour applies")]
    public int Area;
    /// <summary>
    /// Apply behaviour to NavMesh
    /// </summary>
    [Tooltip("Apply behaviour to NavMeshes")]
    public bool NavMesh;
    /// <summary>
    /// Apply behaviour to NavMesh links
    /// </summary>
    [Tooltip("Apply behaviour to NavMeshLinks")]
    public bool NavMeshLink = true;

    /// <summary>
    /// Currently active agent for this behavior.
    /// </summary>
    public NavMeshAgent Agent => m_agent;
    public Animator Animator => m_animator;

    private NavMeshAgent m_agent;
    private Animator m_animator;

    public virtual bool IsActive(NavMeshAgent agent, int area, bool isLink)
    {
        return (isLink ? NavMeshLink : NavMesh) && Area == area;
    }
    
    public virtual void OnEnter(NavMeshAgent agent, Animator animator)
    {
        m_agent = agent;
        m_animator = animator;
    }

    public virtual void OnLeave()
    {
        m_agent = null;
        m_animator = null;
    }
    
    public abstract void OnUpdate();
    
}
