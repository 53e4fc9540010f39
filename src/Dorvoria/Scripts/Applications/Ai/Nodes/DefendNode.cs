using Rock;
using UnityEngine;

/// <summary>
/// Move randomly in range of defend target. Failure when defend target is null.
/// </summary>
[NodeDescription("Defend", "Move randomly in range of destination. Failure when destionation is null.")] 
public class DefendNode : AiNode
{
    /// <summary>
    /// Radius of the circle in which to defend.
    /// </summary>
    [Parameter, Tooltip("Radius of the circle in which to defend.")]
    public float Range = 50f;

    /// <summary>
    /// Move node
    /// </summary>
    [SerializeReference]
    public AiNode Move;

    /// <summary>
    /// Destination result variable
    /// </summary>
    public AiVariable<Vector3> Destination;

    /// <summary>
    /// Target to defend
    /// </summary>
    [Parameter, Tooltip("Target to defend")] 
    public GameObject DefendTarget;
    
    /// <summary>
    /// Select patrol points on the edge of the circle only (not inside).
    /// </summary>
    [Parameter, Tooltip("Select patrol points on the edge of the circle only (not inside).")]
    public bool Perimeter;

    private Train m_train;

    /// <summary>
    /// Go to new random destination after Move child finishes.
    /// </summary>
    /// <param name="childNode"></param>
    /// <param name="childResult"></param>
    /// <returns></returns>
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return Tick();
    }   
    
    /// <summary>
    /// Select first patrol destination on node start.
    /// </summary>
    /// <returns></returns>
    public override AiResult OnStart()
    {
        return Tick();
    }

    /// <inheritdoc />
    public override void OnStop()
    {
    }
    
    public override AiResult Tick()
    {
        // need a defend target
        if (DefendTarget == null)
            return AiResult.Failure;
        
        // random point in 2d circle, using y as height
        Vector2 offset = Random.insideUnitCircle;
        if (Perimeter)
            offset = offset.normalized;

        // train might be moving slowly
        // use its location as defend target - if it's known
        GameObject origin = (DefendTarget.TryCacheComponent(ref m_train) && m_train.Location != null)
            ? m_train.Location.gameObject
            : DefendTarget;
        
        // random point inside the circle
        Destination.Value = origin.transform.position + new Vector3(offset.x, 0, offset.y) * Range;
        
        return Move;
    }
}
