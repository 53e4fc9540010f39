/*
 * Defines a sphere trigger shape. Its LocalMatrix moves a unit space to m_center and scales it
 * uniformly by m_radius, with no rotation. RaycastBatch is handed to the base constructor as this
 * shape's batch raycast function.
 */
using AOT;
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

/// <summary>Sphere shape for environment raycast</summary>
[BurstCompile]
public partial class SubTriggerSphere : SubTrigger
{
    /// <summary>Center of sphere</summary>
    public Vector3 Center { get => m_center; set => m_center = value; }
    /// <summary>Radius of sphere</summary>
    public float Radius { get => m_radius; set => m_radius = value; }
    /// <summary>Transformation matrix</summary>
    public override Matrix4x4 LocalMatrix => Matrix4x4.TRS(m_center, Quaternion.identity, Vector3.one * m_radius);

    /// <summary>Center</summary>
    [SerializeField]
    private Vector3 m_center = Vector3.zero;
    /// <summary>Radius</summary>
    [SerializeField]
    private float m_radius = 0.5f;

    /// <summary>Raycast delegate</summary>
    public static readonly unsafe SubTriggerRaycastDelegate RaycastBatchFunc = new SubTriggerRaycastDelegate(RaycastBatch);

    /// <summary>Sphere shape</summary>
    public SubTriggerSphere() : base(RaycastBatchFunc) { }

    /// <summary>Batch raycast sheres</summary>
    [MonoPInvokeCallback(typeof(SubTriggerRaycastDelegate))]
    [BurstCompile]
    private unsafe static void RaycastBatch(SubTriggerRaycast* raycasts, int count)
    {
        // Forwards the same pointer and count to RaycastBatchManaged, which fills the batch.
        RaycastBatchManaged(raycasts, count);
    }

    /// <summary>
    /// Visualize
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        // Drawing in the transform's local space keeps the gizmo in line with how center and
        // radius are stored.
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireSphere(m_center, m_radius);
    }
}
