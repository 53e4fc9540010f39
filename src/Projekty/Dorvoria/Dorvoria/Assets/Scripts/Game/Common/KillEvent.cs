using UnityEngine;

/// <summary>
/// Event called when some object kills another object
/// </summary>
public struct KillEvent
{
    /// <summary>
    /// Killing object
    /// </summary>
    public GameObject Killer;
    /// <summary>
    /// Health component of object that was killed
    /// </summary>
    public Health KilledHealth;

    /// <inheritdoc cref="KillEvent"/>
    public KillEvent(GameObject killer, Health killedHealth)
    {
        Killer = killer;
        KilledHealth = killedHealth;
    }
}
