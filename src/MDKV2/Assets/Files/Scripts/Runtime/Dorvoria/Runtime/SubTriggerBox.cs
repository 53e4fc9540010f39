/*
 * Box sub-trigger: its batch raycast tests each ray against the unit cube from -0.5 to 0.5 through
 * the matrix supplied with that ray. LocalMatrix offsets and scales that cube to m_center and
 * m_size, matching the gizmo. A hit only lowers the distance already stored in the ray's shared
 * hit record.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Box shaped sub-trigger for optimized raycasting against multiple triggers.
/// </summary>
[BurstCompile]
public class SubTriggerBox : SubTrigger
{
    [SerializeField] private Vector3 m_center = Vector3.zero;
    [SerializeField] private Vector3 m_size = Vector3.one;

    public Vector3 Center { get => m_center; set => m_center = value; }
    public Vector3 Size { get => m_size; set => m_size = value; }

    public override Matrix4x4 LocalMatrix => Matrix4x4.TRS(m_center, Quaternion.identity, m_size);

    public SubTriggerBox() : base(RaycastBatchFunc)
    {
    }

    /// <summary>
    /// A single delegate instance shared by every box and passed to the base constructor.
    /// </summary>
    public static readonly unsafe SubTriggerRaycastDelegate RaycastBatchFunc = new SubTriggerRaycastDelegate(RaycastBatch);

    [BurstCompile]
    [AOT.MonoPInvokeCallback(typeof(SubTriggerRaycastDelegate))]
    private static unsafe void RaycastBatch(SubTriggerRaycast* raycasts, int count)
    {
        for (int i = 0; i < count; i++)
        {
            SubTriggerRaycast* raycast = &raycasts[i];

            if (PhysicsHelper.Intersect(raycast->Ray.Origin, raycast->Ray.Direction, raycast->Matrix, new float3(-0.5f), new float3(0.5f), out var NoS, out var NoE))
            {
                // A negative NoS falls back to NoE; for example, NoS -1 and NoE 2 give 2.
                var d = NoS < 0.0f ? NoE : NoS;
                // Only a non-negative distance closer than the stored one replaces it, so several
                // shapes' batches can run over the same hit record and keep the nearest.
                if (d < raycast->Hit->Distance && d >= 0.0f)
                {
                    raycast->Hit->Distance = d;
                    raycast->Hit->TransformFromInterfaceId = 0;
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(m_center, m_size);
    }
}
