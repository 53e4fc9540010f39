using UnityEngine;

/// <summary>
/// Gives the animator of an object whose animator sits elsewhere in its hierarchy (AI animation nodes use it).
/// </summary>
public interface IAnimatorProvider
{
}
