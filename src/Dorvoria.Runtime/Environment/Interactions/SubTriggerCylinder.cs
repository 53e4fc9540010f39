/*
 * Defines a cylinder trigger shape and a Burst raycast routine for it. LocalMatrix maps a unit
 * cylinder to the configured center, axis, radius and height. The unit cylinder has radius 0.5 and
 * height 2, is centered at the origin and runs along Y. RaycastBatch, passed to the base
 * constructor, tests rays that are already in that unit space and writes each nearest hit distance
 * back into the batch.
 */
using AOT;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

/// <summary>Cylinder shape for environment raycast</summary>
[BurstCompile]
public class SubTriggerCylinder : SubTrigger
{
    /// <summary>Center of cylinder</summary>
    public Vector3 Center { get => m_center; set => m_center = value; }
    /// <summary>Radius of cylinder</summary>
    public float Radius { get => m_radius; set => m_radius = value; }
    /// <summary>Height of cylinder</summary>
    public float Height { get => m_height; set => m_height = value; }
    /// <summary>Axis of direction 0, 1, or 2 as X, Y, or Z</summary>
    public int Direction { get => m_direction; set => m_direction = value; }

    /// <summary>Local axis</summary>
    public Vector3 LocalAxis => PhysicsExtensions.GetCapsuleDirection(m_direction);
    /// <summary>Transformation matrix</summary>
    public override Matrix4x4 LocalMatrix => Matrix4x4.TRS
    (
        m_center, 
        Quaternion.FromToRotation(Vector3.up, LocalAxis), 
        new Vector3(m_radius * 2f, m_height * 0.5f, m_radius * 2f)
    );

    /// <summary>Local center</summary>
    [SerializeField]
    private Vector3 m_center = Vector3.zero;
    /// <summary>Local radius</summary>
    [SerializeField]
    private float m_radius = 0.5f;
    /// <summary>Local height</summary>
    [SerializeField]
    private float m_height = 1f;
    /// <summary>Axis of direction</summary>
    [SerializeField, Tooltip("Cylinder direction 0, 1 or 2, refers to height direction X,Y or Z")]
    private int m_direction = 1;

    /// <summary>Raycast function</summary>
    public static readonly unsafe SubTriggerRaycastDelegate RaycastBatchFunc = new SubTriggerRaycastDelegate(RaycastBatch);

    /// <summary>Cylinder shape</summary>
    public SubTriggerCylinder() : base(RaycastBatchFunc) { }

    /// <summary>Batch raycast cylinders</summary>
    [MonoPInvokeCallback(typeof(SubTriggerRaycastDelegate))]
    [BurstCompile]
    private unsafe static void RaycastBatch(SubTriggerRaycast* raycasts, int count)
    {
        // Each of the count entries is handled on its own, and its HitDistance is overwritten in
        // place.
        for (int i = 0; i < count; i++)
        {
            SubTriggerRaycast* raycast = raycasts + i;
            Vector3 origin = new Vector3((*raycast).Origin.x, (*raycast).Origin.y, (*raycast).Origin.z);
            Vector3 dir = new Vector3((*raycast).Direction.x, (*raycast).Direction.y, (*raycast).Direction.z);

            // This stays float.MaxValue when neither the side nor a cap is hit, and later tests
            // only replace it with a smaller t.
            float distance = float.MaxValue; // result distance to nearest hit

            // Vector3.up serves as the axis and cap normal rather than a point. Radius 0.5 and
            // height 2 match the scale 2r and h/2 used in LocalMatrix.
            Vector3 targetCenter = Vector3.up;
            float targetRadius = 0.5f;
            float targetHeight = 2f;

            // In the XZ plane the cylinder's side is a circle around (0,0).
            Vector2 xzOrigin = origin.GetXZ(); // xz center is 0,0
            Vector2 xzDirection = dir.GetXZ();
            float xzDistance = xzDirection.magnitude;

            // A ray nearly parallel to the axis has almost no XZ motion, so the side test and its
            // division are skipped. The caps below still catch such a ray.
            if (xzDistance > 0.0001f)
            {
                Vector2 xzDirectionNorm = xzDirection / xzDistance; // normalize

                // Cylinder side.
                Vector2 topCenter = new Vector2();
                if (Collisions2D.RayIntersectsCircle(ref xzOrigin, ref xzDirectionNorm, ref topCenter, targetRadius, out float tp))
                {
                    // The 2D hit is measured along the normalized XZ direction, and dividing by
                    // the XZ length turns it into the parameter along dir. For example, with dir
                    // (0.6, 0.8, 0), a 2D hit at 0.3 gives t = 0.5.
                    tp /= xzDistance; // normalize to direction
                    // The dot product with up gives the hit's Y, so a side hit counts only between
                    // the caps at -1 and +1.
                    float tpy = Vector3.Dot(targetCenter, origin + dir * tp); // check if the hit is within the height of the cylinder
                    if (tpy >= -targetHeight * 0.5f && tpy <= targetHeight * 0.5f) // inside cylinder's height                    
                        distance = tp;
                }
            }


            // The cap discs lie at y = +1 and y = -1, and each replaces the current distance only
            // if it is nearer.
            Vector3 tv = targetCenter * targetHeight * 0.5f; // caps are at +h/2 and -h/2

            // Circle bottom/top.
            if (Collisions.RayIntersectsCircle(ref origin, ref dir, ref tv, ref targetCenter, targetRadius, out float t1) && t1 < distance)
                distance = t1;

            tv = -targetCenter * targetHeight * 0.5f;
            if (Collisions.RayIntersectsCircle(ref origin, ref dir, ref tv, ref targetCenter, targetRadius, out float t2) && t2 < distance)
                distance = t2;

            (*raycast).HitDistance = distance;
        }
    }

    /// <summary>
    /// Visualize
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Vector3 axis = this.LocalAxis;
        // Right is perpendicular to the Y axis, and up is perpendicular to X and Z, so either
        // gives a side direction.
        Vector3 perpendicularAxis = m_direction == 1 
            ? Vector3.right 
            : Vector3.up;
        // The cross product gives a second side direction, so the four edge lines sit 90 degrees
        // apart.
        Vector3 perpendicularAxis2 = Vector3.Cross(axis, perpendicularAxis);
        Vector3 topCenter = m_center + axis * m_height * 0.5f;
        Vector3 bottomCenter = m_center - axis * m_height * 0.5f;

        Gizmos.color = Color.green;
        Gizmos.matrix = transform.localToWorldMatrix;

        GizmoExtension.DrawCircle(topCenter, axis, m_radius);
        GizmoExtension.DrawCircle(bottomCenter, axis, m_radius);
        Gizmos.DrawLine(bottomCenter + perpendicularAxis * m_radius, topCenter + perpendicularAxis * m_radius);
        Gizmos.DrawLine(bottomCenter - perpendicularAxis * m_radius, topCenter - perpendicularAxis * m_radius);
        Gizmos.DrawLine(bottomCenter + perpendicularAxis2 * m_radius, topCenter + perpendicularAxis2 * m_radius);
        Gizmos.DrawLine(bottomCenter - perpendicularAxis2 * m_radius, topCenter - perpendicularAxis2 * m_radius);
    }
}
