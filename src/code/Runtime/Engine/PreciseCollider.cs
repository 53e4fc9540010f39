using Rock;
using UnityEngine;

/// <summary>
/// Precise collider is a simple collection of colliders.
/// </summary>
public abstract class PreciseColliderBase : MonoBehaviour
{
    /// <summary>
    /// Precise colliders
    /// </summary>
    public abstract ArrayReader<Collider> PreciseColliders { get; }
}
