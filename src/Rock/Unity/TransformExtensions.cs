/*
 * Walks, names and clears a transform's children, and sets single rotation, scale and anchor
 * components. Each setter copies the current struct value, changes one component and assigns the
 * whole value back, since these properties return copies.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Hierarchy and pose helpers on transforms and rect transforms.
public static class TransformExtensions
{
    /// <summary>
    /// Yields lazily by index, so children added or removed during the loop shift what comes next.
    /// </summary>
    public static IEnumerable<Transform> GetChildren(this Transform transform)
    {
        for (int i = 0; i < transform.childCount; i++)
            yield return transform.GetChild(i);
    }

    // The names from the root down to the transform, separated by '/'.
    public static string GetPath(this Transform transform)
    {
        // Prepends each ancestor's name, so a 'Button' under 'Panel' under 'Canvas' gives
        // 'Canvas/Panel/Button'.
        var path = new StringBuilder(transform.name);
        for (var parent = transform.parent; parent != null; parent = parent.parent)
            path.Insert(0, parent.name + "/");
        return path.ToString();
    }

    public static void DestroyChildren(this Transform transform)
    {
        // Object.Destroy waits until the end of the frame, so childCount and the indices stay put
        // while this loop runs.
        foreach (var child in transform.GetChildren())
            Object.Destroy(child.gameObject);
    }

    // Destroys at the end of the frame when playing, at once in the editor.
    public static void DestroyChildrenAuto(this Transform transform)
    {
        // Walks from the last child down, so when a child is removed at once, the indices still to
        // be visited do not shift.
        for (int i = transform.childCount - 1; i >= 0; i--)
            transform.GetChild(i).gameObject.DestroyAuto();
    }

    public static void SetLocalRotationX(this Transform transform, float angle) => SetLocalEulerAngle(transform, 0, angle);
    public static void SetLocalRotationY(this Transform transform, float angle) => SetLocalEulerAngle(transform, 1, angle);
    public static void SetLocalRotationZ(this Transform transform, float angle) => SetLocalEulerAngle(transform, 2, angle);

    /// <summary>
    /// Axis 0, 1 or 2 picks x, y or z through the Vector3 indexer. The other two angles go back as
    /// Unity reports them from the current rotation.
    /// </summary>
    private static void SetLocalEulerAngle(Transform transform, int axis, float angle)
    {
        var angles = transform.localEulerAngles;
        angles[axis] = angle;
        transform.localEulerAngles = angles;
    }

    public static void SetScaleX(this Transform transform, float scale)
    {
        var localScale = transform.localScale;
        localScale.x = scale;
        transform.localScale = localScale;
    }

    // Maps the transform's local space into the local space of 'relativeTo' (world space when it is null).
    public static Matrix4x4 CalculateRelativeMatrix(this Transform transform, Transform relativeTo)
    {
        return relativeTo != null ? relativeTo.worldToLocalMatrix * transform.localToWorldMatrix : transform.localToWorldMatrix;
    }

    // The rect in the transform's own space.
    public static Bounds GetLocalBounds(this RectTransform transform)
    {
        var rect = transform.rect;
        return new Bounds(rect.center, rect.size);
    }

    public static Bounds GetWorldBounds(this RectTransform transform)
    {
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        // Starts at the first corner with zero size and takes in the other three. The result is
        // the world-axis-aligned box around a rect that may be rotated.
        var bounds = new Bounds(corners[0], Vector3.zero);
        for (int i = 1; i < corners.Length; i++)
            bounds.Encapsulate(corners[i]);
        return bounds;
    }

    public static void SetAnchorX(this RectTransform transform, float x)
    {
        // Setting min and max to one value turns any horizontal stretch into a single anchor
        // point.
        transform.anchorMin = new Vector2(x, transform.anchorMin.y);
        transform.anchorMax = new Vector2(x, transform.anchorMax.y);
    }

    public static void SetAnchorY(this RectTransform transform, float y)
    {
        transform.anchorMin = new Vector2(transform.anchorMin.x, y);
        transform.anchorMax = new Vector2(transform.anchorMax.x, y);
    }
}
