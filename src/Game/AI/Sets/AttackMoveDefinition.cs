/*
 * Stores one attack's trigger rules as an asset: a distance band, azimuth and elevation limits in
 * degrees, a cooldown, a duration, an animator trigger and an optional NavMesh probe point.
 * AttackMoveSet reads these when weighting candidate moves, and the weight used in weighted
 * selection is ProbabilityOfTheAttack.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/AttackMove")]
public class AttackMoveDefinition : ScriptableObject, IWeightedElement
{
    [Tooltip("The minimum distance in which the attack will get triggered")]
    public float MinTriggerDistance;
    
    [Tooltip("The maximum distance in which the attack will get triggered")]
    public float MaxTriggerDistance;

    [Tooltip("The weighted chance of the attack to be triggered when there are multiple different attacks. The bigger the number the bigger the chance the attack will be chosen. Imagine it like adding tickets to the lottery.")]
    public float ProbabilityOfTheAttack;

    [Tooltip("The minimum values of the angle for the trigger zone. X -> horizontal, Y -> vertical. Keep the vertical between (-89.99,89.99). Putting the same max and minvalues means it target the whole circle.")]
    public Vector2 MinAngles;
    
    [Tooltip("The maximum values of the angle for the trigger zone. X -> horizontal, Y -> vertical. Keep the vertical between (-89.99,89.99). Putting the same max and minvalues means it target the whole circle.")]
    public Vector2 MaxAngles;
    
    [Tooltip("The cooldown for when the attack can be triggered again")]
    public float Cooldown;
    
    [Tooltip("The duration of the attack")]
    public float Duration;

    [Tooltip("The animator trigger string")]
    public AnimatorString AttackAnimationTriggerName;

    [Tooltip("The position to check (in the agents local system) for NavMesh to decide if attack should be made, leave on default to not do any check")]
    public Vector3 NavMeshCheckOffset;

    float IWeightedElement.Weight => ProbabilityOfTheAttack;

    [Validate("The elevation angles must be within the internaval (-90,90) exclusive")]
    public bool ValidateYAngles()
    {
        // Both elevation limits must lie strictly between -90 and 90, so exactly -90 or 90 fails.
        return MinAngles.y > -90f && MinAngles.y < 90f && MaxAngles.y > -90f && MaxAngles.y < 90f;
    }
    
    /// <summary>
    /// This checks raw values, while AttackMoveSet wraps the limits with MathUtil.Wrap over 0..360
    /// before comparing. So MinAngles.x -45 with MaxAngles.x 45 passes here and becomes a zone
    /// straddling straight ahead.
    /// </summary>
    [Validate("The minimum angle has to be lower than the maximum angle")]
    public bool ValidateAngles()
    {
        return MinAngles.x <= MaxAngles.x && MinAngles.y <= MaxAngles.y;
    }
}
