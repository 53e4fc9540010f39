using UnityEngine;

/// <summary>
/// Tells the crosshair and hit HUD whose tool, events and view they show (e.g. a turret's when its operator uses it);
/// without one the local player's are shown.
/// </summary>
public interface ICrosshairSourceProvider
{
    ToolUser ToolUser { get; }
    GameObject EventSource { get; }
    Vector3 ViewDirection { get; }
}
