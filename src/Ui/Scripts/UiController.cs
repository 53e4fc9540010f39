using UnityEngine;

/// <summary>Base of the components that present a game object's state to its UI (the UI reads their properties).</summary>
public abstract class UiController : MonoBehaviour
{
}
