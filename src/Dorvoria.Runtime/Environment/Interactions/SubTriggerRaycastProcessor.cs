using AOT;
using System;
using System.Linq;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

/// <summary>Cached job to multi raycast SubTriggers</summary>
[BurstCompile]
public struct SubTriggerRaycastProcessor : IDisposable
{
    /// <summary>Shape grouped by type</summary>
    public struct ShapeItem
    {
        /// <summary>Raycast function per burst type</summary>
        public FunctionPointer<SubTriggerRaycastDelegate> Raycast;
        /// <summary>Index of first matrix</summary>
        public int Index;
        /// <summary>Count of matrices of that shape type</summary>
        public int Count;
    }

    /// <summary>Cached delegate to multi raycast</summary>
    private static RaycastDelegate m_raycast;

    /// <summary>Monobehaviour owner path</summary>
    public Transform Owner;
    /// <summary>All triggers</summary>
    public SubTrigger[] Triggers;
    /// <summary>Item shape per type</summary>
    public NativeArray<ShapeItem> Shapes;
    /// <summary>Transformation matrix per trigger</summary>
    public NativeArray<float4x4> Matrices;
    /// <summary>Inverse transformation matrix per trigger</summary>
    public NativeArray<float4x4> InverseMatrices;

    /// <summary>Construct with owner transform and triggers</summary>
    /// <param name="owner">Owner</param>
    /// <param name="triggers">Managed triggers</param>
    public SubTriggerRaycastProcessor(Transform owner, SubTrigger[] triggers)
    {
        // Find distinct shapes in scripts
        var shapes = triggers.Select(s => s.RaycastFunc).Distinct().ToArray();

        Owner = owner;
        Triggers = new SubTrigger[triggers.Length]; // must be same as unsorted version
        Shapes = new NativeArray<ShapeItem>(shapes.Length, Allocator.Persistent);
        Matrices = new NativeArray<float4x4>(triggers.Length, Allocator.Persistent);
        InverseMatrices = new NativeArray<float4x4>(triggers.Length, Allocator.Persistent);
        int sortedIndex = 0;

        for (int i = 0; i < Shapes.Length; i++)
        {
            var type = shapes[i];
            ShapeItem item = new ShapeItem
            {
                Raycast = BurstCompiler.CompileFunctionPointer(type),
                Index = sortedIndex,
            };

            foreach (var trigger in triggers)
            {
                if (trigger.RaycastFunc == type)
                {
                    Triggers[sortedIndex] = trigger;
                    Matrices[sortedIndex] = trigger.transform.CalculateRelativeMatrix(owner) * trigger.LocalMatrix;
                    InverseMatrices[sortedIndex] = math.inverse(Matrices[sortedIndex]); // WORLD to LOCAL
                    sortedIndex++;
                }
            }

            item.Count = sortedIndex - item.Index;
            Shapes[i] = item;
        }
    }

    /// <summary>Dispose</summary>
    public void Dispose()
    {
        Owner = null;
        Shapes.Dispose();
        Matrices.Dispose();
        InverseMatrices.Dispose();
    }

    /// <summary>Update transform at index</summary>
    /// <param name="index">Index to update</param>
    public void UpdateTransform(int index)
    {
        Matrices[index] = Triggers[index].transform.CalculateRelativeMatrix(Owner) * Triggers[index].LocalMatrix;
        InverseMatrices[index] = math.inverse(Matrices[index]);
    }

    /// <summary>Update all transforms</summary>
    public void UpdateTransforms()
    {
        for (int i = 0; i < Triggers.Length; i++)
            UpdateTransform(i);
    }

    /// <summary>
    /// Raycast against all
    /// </summary>
    /// <param name="origin">Origin</param>
    /// <param name="direction">Direction</param>
    /// <param name="hit">Hit world</param>
    /// <returns>True if hit</returns>
    public bool Raycast(float3 origin, float3 direction, out SubTrigger.Hit hit)
    {
        int index = Raycast(origin, direction, out hit.Distance);
        if (index >= 0)
        {
            hit.Transform = Triggers[index].transform;
            return true;
        }
        else
        {
            hit.Transform = null;
            return false;
        }
    }

    /// <summary>Local to world matrix, unity version for perf reasons (burst wont inline math.transform)</summary>
    private unsafe delegate int RaycastDelegate
    (
        [NoAlias] in Matrix4x4 localToWorld,
        [NoAlias] in Matrix4x4 worldToLocal,
        [NoAlias] in float3 origin,
        [NoAlias] in float3 direction,
        [NoAlias] out float hitDistance,
        [NoAlias] ShapeItem* shapes,
        int shapeCount,
        [NoAlias] float4x4* matrices,
        [NoAlias] float4x4* inverseMatrices,
        int matrixCount
    );

    /// <summary>Raycast</summary>
    public unsafe int Raycast(float3 origin, float3 direction, out float hitDistance)
    {
        if (m_raycast == null)
            m_raycast = BurstCompiler.CompileFunctionPointer<RaycastDelegate>(Raycast).Invoke;

        Vector3 sourcePos = Owner.transform.InverseTransformPoint(origin);
        Vector3 targetPos = Owner.transform.InverseTransformPoint(origin + direction);
        Vector3 relativeDir = targetPos - sourcePos;
        Vector3 relativeDirNorm = relativeDir.normalized;
        
        int triggerIndex = m_raycast
        (
            Owner.localToWorldMatrix,
            Owner.worldToLocalMatrix,
            sourcePos,
            relativeDirNorm,
            out hitDistance,
            (ShapeItem*)Shapes.GetUnsafePtr(),
            Shapes.Length,
            (float4x4*)Matrices.GetUnsafePtr(),
            (float4x4*)InverseMatrices.GetUnsafePtr(),
            Matrices.Length
        );

        // Workaround, resulting distance is world space dependent - doesnt work with scaling, so we recalculate it
        hitDistance = math.distance(origin, Owner.transform.TransformPoint(sourcePos + relativeDirNorm * hitDistance));

        return triggerIndex;
    }

    /// <summary>Raycast nearest against all shapes using entry data</summary>
    [BurstCompile]
    [MonoPInvokeCallback(typeof(RaycastDelegate))]
    private unsafe static int Raycast
    (
        [NoAlias] in Matrix4x4 localToWorld0,
        [NoAlias] in Matrix4x4 worldToLocal0,
        [NoAlias] in float3 origin0,
        [NoAlias] in float3 direction0,
        out float hitDistance,
        [NoAlias] ShapeItem* shapes,
        int shapeCount,
        [NoAlias] float4x4* matrices,
        [NoAlias] float4x4* inverseMatrices,
        int matrixCount
    )
    {
        int triggerIndex = -1; // idx of trigger
        float minDistSq = float.MaxValue; // with respect to square magnitude
        float3 origin = origin0;
        float3 direction = direction0;

        using (var raycasts = new NativeArray<SubTriggerRaycast>(matrixCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory))
        {
            // Transform ray into local triggers space
            for (int i = 0; i < matrixCount; i++)
            {
                var raycast = new SubTriggerRaycast();
                raycast.Origin = math.transform(inverseMatrices[i], origin);
                raycast.Direction = math.normalize(math.transform(inverseMatrices[i], origin + direction) - raycast.Origin);
                raycast.Unused = 0f;
                raycast.HitDistance = float.MaxValue;
                raycasts[i] = raycast;
            }

            // dispatch in groups by type, sorted to cache more efficiently
            for (int i = 0; i < shapeCount; i++)
            {
                var shape = shapes[i];
                var subraycast = raycasts.GetSubArray(shape.Index, shape.Count);
                shape.Raycast.Invoke.Invoke((SubTriggerRaycast*)subraycast.GetUnsafePtr(), subraycast.Length);
            }

            // look for nearest
            for (int i = 0; i < matrixCount; i++)
            {
                float3 hit = math.transform(matrices[i], raycasts[i].Origin + raycasts[i].Direction * raycasts[i].HitDistance);
                float distsq = math.distancesq(origin, hit);

                if (distsq < minDistSq)
                {
                    minDistSq = distsq;
                    triggerIndex = i;
                }
            }
        }

        // world distance
        hitDistance = math.sqrt(minDistSq);

        return triggerIndex;
    }
}
