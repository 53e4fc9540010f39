using UnityEngine;

/// <summary>
/// Setups AI for the drillship when fleet is not controlled by local player.
/// </summary>
public class AiDrillship : ActivationBehaviour, ITeamChangeNotify, IPersistentBehaviourPostLoad
{
    [NotNull]
    [SerializeField]
    private TrainCrew m_crew;

    private void Start() => UpdateState(m_crew.IsAiOwned);

    void ITeamChangeNotify.OnTeamChanged() => UpdateState(m_crew.IsAiOwned);
    void IPersistentBehaviourPostLoad.PostLoad() => UpdateState(m_crew.IsAiOwned);
}
