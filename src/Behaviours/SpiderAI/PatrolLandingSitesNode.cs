using UnityEngine;
using UnityEngine.AI;

[NodeDescription("PatrolLandingSites", "Patrol landing site belonging to same island node. Failure when agent is not part of the crew.")]
public class PatrolLandingSitesNode : AiNode
{
    [SerializeReference] public AiNode Move;
    [Parameter] public TrainCrewMember CrewMember;
    [Parameter] public bool RandomOrder = true;
    public AiVariable<Vector3> Destination;

    private Train m_train;
    private CellNode m_node;
    private int m_currentIndex = -1;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return Tick();
    }

    public override AiResult OnStart()
    {
        // Cached crew member train
        if(m_train == null)
        {
            m_train = CrewMember.PrimaryDrillship.TryGetComponentSafe<Train>();
        }

        if(m_train != null && m_train.Location != null)
        {
            m_node = m_train.Location.Node;
        }

        return Tick();
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        // State not met
        if(m_node == null)
        {
            return AiResult.Failure;
        }

        var landingSites = m_node.LandingSites;

        // Next site in order or random
        m_currentIndex = RandomOrder ? Random.Range(0, landingSites.Count) : (m_currentIndex + 1) % landingSites.Count;

        var selected = landingSites[m_currentIndex];

        //Search for a patrol path, if no path where found get random
        if(selected.TryGetComponentSafe(out PatrolPath patrolPath))
        {
            //Get a random patrol path point
            Destination.Value = patrolPath[Random.Range(0, patrolPath.Length)].position;
        }
        else
        {
            // No patrol path, move to random position within cell
            var insideCircle = Random.insideUnitCircle * 10f;
            Destination.Value = selected.transform.position + new Vector3(insideCircle.x, 0, insideCircle.y);
        }

        return Move;
    }
}
