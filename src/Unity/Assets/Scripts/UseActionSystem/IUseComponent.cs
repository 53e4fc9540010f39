using UnityEngine;

/// <summary>
/// An object the player can use (aim at and press use): its state for a user, the use itself, and what to highlight.
/// </summary>
public interface IUseComponent
{
    GameObject Highlight { get; }
    UseState GetState(GameObject user);
    void Use(GameObject user);
}
