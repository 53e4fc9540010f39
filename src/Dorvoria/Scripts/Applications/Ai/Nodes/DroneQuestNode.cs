/*
 * Keeps the drone's work state on for one tick interval. OnStart switches it on, the Tick after
 * WorkDuration switches it off and succeeds, and OnStop switches it off again if the node is
 * interrupted.
 */
using System;
using Rock;
using UnityEngine.Networking;

[NodeDescription("Drone Quest", "Performs the work animation")]
public class DroneQuestNode : AiNode
{
    [Parameter]
    public DroneQuestBehaviour QuestBehaviour;
    
    [Parameter]
    public float WorkDuration;
    
    public override float TickInterval => WorkDuration;
    
    private DroneQuestNode() : base(true) { }

    /// <summary>
    /// Called after node has been started and becomes current.
    /// </summary>
    public override AiResult OnStart()
    {
        QuestBehaviour.SetWorkState(true);
        return AiResult.Progress;
    }

    public override void OnStop()
    {
        QuestBehaviour.SetWorkState(false);
    }

    public override AiResult Tick()
    {
        QuestBehaviour.SetWorkState(false);
        return AiResult.Success;
    }
}
