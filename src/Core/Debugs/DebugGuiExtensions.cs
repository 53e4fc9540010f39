using UnityEngine;

/// <summary>Where debug GUI text for a world position goes on screen.</summary>
public static class DebugGuiExtensions
{
    /// <summary>Whether the position is in front of the camera and within the distance; gives its screen position.</summary>
    public static bool CanDrawGui(this Camera camera, Vector3 position, float maxDistance, out Vector3 screenPosition)
    {
        if (camera == null)
        {
            screenPosition = default;
            return false;
        }

        screenPosition = camera.WorldToScreenPoint(position);
        return screenPosition.z > 0f && screenPosition.z <= maxDistance;
    }

    public static bool CanDrawGui(this Camera camera, Transform target, Vector3 offset, float maxDistance, out Vector3 screenPosition)
        => camera.CanDrawGui(target.position + offset, maxDistance, out screenPosition);
}
