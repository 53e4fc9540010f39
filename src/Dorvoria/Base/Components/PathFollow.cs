/*
 * Moves the object along a PathBase. Each frame it samples Interpolate at the normalized Position,
 * reorients that pose according to Rotation, and writes the pose to the transform. Because it runs
 * in edit mode, the pose is applied in the editor as well, but Position only advances while the
 * application is playing. When the object is selected, it draws forward and up lines along the
 * whole path, using the same rotation logic.
 */
using UnityEngine;

/// <summary>
/// Component which moves with object alongside a path.
/// </summary>
[ExecuteInEditMode]
public class PathFollow : MonoBehaviour
{
    [Tooltip("The path to follow")]
    public PathBase Path;

    [Tooltip("The object at which is this object pointing")]
    public GameObject Focus;

    [Tooltip("Current normalized position on the path")]
    [Range(0, 1)]
    public float Position;

    [Tooltip("How long it will take to follow the path in seconds")]
    public float Duration = 10;

    [Tooltip("True when following the path")]
    public bool IsRunning = true;

    [Tooltip("True to loop infinitely")]
    public bool Loop = true;

    [Tooltip("How is object rotated along the path")]
    public RotationMode Rotation;

    #region Messages

    private void Update()
    {
        if (IsRunning && Path != null)
        {
            var pose = Path.Interpolate(Position);
            ApplyRotation(Position, ref pose);
            pose.AssignTo(transform);

            if (Application.isPlaying)
            {
                // One full traversal takes Duration seconds. With Duration 10 and a 0.02 s frame,
                // Position moves by 0.002.
                Position += Time.deltaTime / Duration;
                if (Position >= 1)
                {
                    if (Loop)
                    {
                        // The modulo keeps the overshoot, so 1.003 wraps to 0.003 instead of
                        // restarting at exactly 0.
                        Position %= 1;
                    }
                    else
                    {
                        // Position is left at or above 1. The whole body of Update is then skipped
                        // until IsRunning is set again.
                        IsRunning = false;
                    }
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (Path == null || Path.PointCount < 3 || Path.DrawTessellation == 0)
            return;

        var totalLength = Path.DrawTessellation * Path.PointCount;
        for (var i = 0; i <= totalLength; ++i)
        {
            var t = i / (float)totalLength;
            var pose = Path.Interpolate(t);
            ApplyRotation(t, ref pose);

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(pose.Position, pose.Position + pose.Orientation.GetForward() * 2);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(pose.Position, pose.Position + pose.Orientation.GetUp() * 2);
        }
    }

    public void ApplyRotation(float t, ref QTransform pose)
    {
        switch (Rotation)
        {
            case RotationMode.Fixed: // Use gameObject rotation
                pose.Orientation = transform.rotation;
                break;

            // The double cross product removes the vertical part of the path's forward direction.
            // The object turns with the path but stays upright.
            case RotationMode.DefaultUp: // Use forward direction while fixing up
                var forward = pose.Orientation.GetForward();
                forward = Vector3.Cross(Vector3.up, Vector3.Cross(forward, Vector3.up));
                pose.Orientation = Quaternion.LookRotation(forward, UnityEngine.Vector3.up);
                break;

            case RotationMode.NodeSlerp: // Blend node rotations using slerp
                // Blends only between the two nodes that bound the current segment. It uses the
                // fraction within the segment returned by GetControlPoints, not the global t.
                t = Path.GetControlPoints(t, out var i0, out var i1, out var i2, out var i3);
                pose.Orientation = Quaternion.Slerp(Path[i1].Orientation, Path[i2].Orientation, t);
                break;

            case RotationMode.NodeSquad: // Blend node rotations using squad
                // Squad builds intermediate quaternions from all four neighbouring node
                // orientations, so the rotation passes through the nodes more smoothly than plain
                // slerp.
                t = Path.GetControlPoints(t, out i0, out i1, out i2, out i3);
                var q0 = Path[i0].Orientation;
                var q1 = Path[i1].Orientation;
                var q2 = Path[i2].Orientation;
                var q3 = Path[i3].Orientation;
                Quaternion a, b, c;
                QuaternionExtensions.SquadSetup(q0, q1, q2, q3, out a, out b, out c);
                pose.Orientation = QuaternionExtensions.Squad(q1, a, b, c, t);
                break;


            case RotationMode.Focus: // Use look rotation to match with the focus positipon
                // Without a Focus, the pose keeps the orientation returned by Interpolate.
                if (Focus != null)
                    pose.Orientation = Quaternion.LookRotation((Focus.transform.position - pose.Position).normalized);
                break;

            default:
                break;
        }
    }

    #endregion
}
