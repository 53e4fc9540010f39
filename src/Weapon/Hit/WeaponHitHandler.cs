using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Base class for handling weapon hits
/// </summary>
public abstract class WeaponHitHandler : NetworkBehaviour
{
    /// <summary>
    /// Handles weapon hit on unit, could be evaluate weapon hit from server, and then distribute to other components. Return true to stop evaluating.
    /// </summary>
    /// <param name="hitData">Data relating to weapon hit.</param>
    /// <returns>Whether to stop evaluating this hit.</returns>
    public abstract bool Handle(ref HitData hitData);
}
