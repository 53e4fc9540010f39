/*
 * A leaf that stores a random float between Minimum and Maximum in Output and succeeds immediately
 * on start. Unity's float Random.Range includes both ends, so with Minimum 2 and Maximum 5 any
 * value from 2 to 5 can come out. Tick does nothing, and a child finishing throws.
 */
using UnityEngine;

[NodeDescription("Random", "Generates a random number")]
public class RandomNode : AiNode
{
    [Parameter] public float Minimum;
    [Parameter] public float Maximum;
    [Tooltip("Stores the random value")] public AiVariable<float> Output;

    public override AiResult OnStart()
    {
        Output.Value = Random.Range(Minimum, Maximum);

        return AiResult.Success;
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new System.InvalidOperationException("Leaf node has no children");
    }
}
