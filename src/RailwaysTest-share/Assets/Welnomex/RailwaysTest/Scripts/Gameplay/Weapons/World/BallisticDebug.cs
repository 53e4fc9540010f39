/*
 * Draws in the editor the two arcs that BallisticCurve.CalculateDirection finds for a shot from
 * origin to target at a given speed, and stores their directions, apexes and flight times in
 * Display properties. OnDrawGizmos picks the speed, which the heuristic may lower, then asks for
 * both solutions. It draws the first arc in red and the second in magenta, sampling the motion in
 * DrawCurve. When no solution is found, only the blue line is drawn. Switch swaps the two end
 * points.
 */
using UnityEngine;

/// <summary>
/// Displays the impact range of ballistic curve fire. Useful to visually verify the calculation of <see cref="BallisticCurve"/>.
/// </summary>
public class BallisticDebug : MonoBehaviour {
    public Vector3 origin;
    public Vector3 target;

    public float MuzzleVelocity = 10f;
    public float Gravity = -9.81f;
    public float Segments = 100f;
    public float Dt = 0.1f;

    public float ColliderRadius = 2f;
    public float ColliderOffset = 1f;


    public bool DrawColliders = false;
    public bool UseHeuristic = false;


    [Display]
    public Vector3 Dir => transform.forward;

    [Display]
    public float normalDirectionDot { get; set; }


    [Display]
    public Vector3 CalculatedDir { get; set; }

    [Display]
    public Vector3 CalculatedApex { get; set; }

    [Display]
    public float CalculatedTime { get; set; }


    [Display]
    public Vector3 CalculatedDir2 { get; set; }

    [Display]
    public Vector3 CalculatedApex2 { get; set; }

    [Display]
    public float CalculatedTime2 { get; set; }


    [Display]
    public float UsedSpeed { get; set; }

    [Display]
    public float Distance => Vector3.Distance(origin, target);


    private void OnDrawGizmos() {
        Vector3 g = Vector3.up * Gravity;

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(origin, target);

        // The vector points from target to origin, so the dot with up is positive when the origin
        // is above the target.
        Vector3 normal = (origin - target).normalized;
        normalDirectionDot = Vector3.Dot(Vector3.up, normal);

        UsedSpeed = MuzzleVelocity;

        Vector3 dir = default, apex = default, dir2 = default, apex2 = default;
        float dur = 0.0f, dur2 = 0.0f;

        if (UseHeuristic) {
            float yDif = target.y - origin.y;
            float v = Vector2.Distance(
                new Vector2(target.x, target.z),
                new Vector2(origin.x, origin.z)
            );

            float weighting = normalDirectionDot;

            // Example: Gravity -9.81, weighting 0.5 and horizontal distance 40 give f =
            // 9.81·0.5·40/100 = 1.962, so a speed of 10 becomes 8.038.
            float f = -Gravity * weighting * v / 100f;

            // For shooting up
            if (origin.y < target.y) {
                // Here weighting is negative and yDif positive, so this term lowers f and raises
                // the used speed.
                f += weighting * -Gravity * yDif / (v) / 7f;
            }

            UsedSpeed -= f;
        }

        if (BallisticCurve.CalculateDirection(
                origin,
                target,
                UsedSpeed,
                Gravity,
                out dir,
                out dur,
                out apex,
                out dir2,
                out dur2,
                out apex2
            )
        ) {
            CalculatedTime = dur;
            CalculatedDir = dir;
            CalculatedApex = apex;

            CalculatedTime2 = dur2;
            CalculatedDir2 = dir2;
            CalculatedApex2 = apex2;

            Gizmos.color = Color.red;
            DrawCurve(g, origin, dir, dur);
            // The apex is an offset from the origin, so the origin is added to it.
            Gizmos.DrawCube(origin + apex, new Vector3(0.2f, 0.2f, 0.2f));

            Gizmos.color = Color.magenta;
            DrawCurve(g, origin, dir2, dur2);
            Gizmos.DrawCube(origin + apex2, new Vector3(0.2f, 0.2f, 0.2f));
        }
    }

    private void DrawCurve(Vector3 g, Vector3 origin, Vector3 dir, float duration) {
        Vector3 v = dir * UsedSpeed;

        Vector3 last = origin;
        // With duration 2 and Segments 100, dt is 0.02 and the loop draws 100 lines. The last
        // point lands at t = duration when Segments is a whole number.
        float dt = duration / Segments;
        for (int i = 1; i <= Segments; ++i) {
            float t = i * dt;
            // Position under constant acceleration: origin + v·t + ½·g·t².
            Vector3 next = origin + v * t + 0.5f * g * t * t;

            Gizmos.DrawLine(last, next);
            last = next;
        }
    }

    [Button]
    private void Switch() {
        var temp = target;
        target = origin;
        origin = temp;
    }
}
