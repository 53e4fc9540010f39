using UnityEngine;

/// <summary>Tells the crosshair and hit HUD whose tool, events and view they show (the local player's without one).</summary>
public interface ICrosshairSourceProvider
{
    ToolUser ToolUser { get; }
    GameObject EventSource { get; }
    Vector3 ViewDirection { get; }
}
