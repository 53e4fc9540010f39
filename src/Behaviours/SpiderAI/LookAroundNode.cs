/*
 * Turns RotatingObject about its local Y axis along the Rotation curve, keeping its X and Z
 * angles. OnStart only resets the curve time and reports Progress. Each tick advances the time by
 * frame time times RotatingSpeed, clamped to the curve's last key, then applies the curve's angle
 * and returns Success at that key.
 */
using UnityEngine;

[NodeDescription("LookAround", "Locally Rotates the given object around the Y axis based on the animation curve and speed")]
public class LookAroundNode : AiNode
{
    [Parameter] public Transform RotatingObject;
    [Parameter, Tooltip("Animation curve with time as X axis and current y angle as Y axis")] public AnimationCurve Rotation;
    [Parameter] public float RotatingSpeed = 1.0f;

    private float m_currentTime;

    public override float TickInterval => 0f;

    public override AiResult OnStart()
    {
        m_currentTime = 0f;

        return AiResult.Progress;
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        // Increment the current time (Number of ticks since the start)
        m_currentTime = Mathf.Min(m_currentTime + Time.deltaTime * RotatingSpeed, Rotation.LastKeyTime());

        RotatingObject.localRotation = Quaternion.Euler(new Vector3(RotatingObject.localEulerAngles.x, Rotation.Evaluate(m_currentTime), RotatingObject.localEulerAngles.z));

        // The exact comparison succeeds because Min pins the time to the last key; with a last key
        // of 3 and a RotatingSpeed of 2, that takes about 1.5 seconds.
        if (m_currentTime != Rotation.LastKeyTime())
        {
            return AiResult.Progress;
        }

        return AiResult.Success;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new System.InvalidOperationException("Leaf node has no children");
    }
}
