using UnityEngine;

/// <summary>
/// Provides coherent interface for all weapon modification effects.
/// </summary>
public abstract class WeaponModification : MonoBehaviour
{
    public abstract void Apply(ref AmmoStats stats);
}
