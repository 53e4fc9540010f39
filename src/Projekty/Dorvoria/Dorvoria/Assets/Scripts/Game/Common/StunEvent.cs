using UnityEngine;

/// <summary>
/// Event generated when <see cref="GameObject"/> receives stun damage
/// </summary>
public struct StunEvent
{
    /// <summary>
    /// Amount of stun damage received
    /// </summary>
    public float StunDamage;
    /// <summary>
    /// Source of the event
    /// </summary>
    public GameObject Source;

    /// <inheritdoc cref="StunEvent"/>
    public StunEvent(float stunDamage, GameObject source)
    {
        StunDamage = stunDamage;
        Source = source;
    }
}
