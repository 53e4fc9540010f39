/*
 * Drives the tilt of wheeled objects so each body's up axis follows the ground under its four
 * wheels. WheelTiltingData holds parallel native buffers: one body transform and one Settings
 * entry per object, and four wheel transforms, raycast commands and hits per object, kept packed
 * by a RemapTable. Each Update, WheelTiltingSystem chains three jobs. The first builds one
 * downward ray per wheel, a batch raycast runs them, and a third job fits a ground normal from the
 * four contact points and turns each body toward it at a capped speed. Add and Remove first
 * complete the in-flight job, because the jobs read the same buffers they change.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.LowLevel;
using UnityEngine.PlayerLoop;

/// <summary>
/// Objects sit at packed indices 0..Count-1. Wheel slots for object n are n*4 to n*4+3, and the
/// same layout is used for commands and hits.
/// </summary>
public struct WheelTiltingData : IDisposable
{
    public struct Settings
    {
        public float UpDistance;
        public float MaxRotSpeedDegrees;
        public float RayLenght;
        public float MaxTiltAngleRad;
        /// <summary>
        /// Precomputed in Add so the tilt clamp can compare a dot product against it without
        /// calling cos every frame.
        /// </summary>
        public float CosMaxTiltAngle;
    }

    private RemapTable m_table;
    private TransformAccessArray m_transforms;
    private TransformAccessArray m_wheels;
    private NativeArray<Settings> m_settings;
    private NativeArray<RaycastCommand> m_commands;
    private NativeArray<RaycastHit> m_hits;

    public TransformAccessArray Transforms => m_transforms;
    public TransformAccessArray Wheels => m_wheels;
    public NativeArray<Settings> SettingData => m_settings;
    public NativeArray<RaycastCommand> Commands => m_commands;
    public NativeArray<RaycastHit> Hits => m_hits;

    public int Count => m_table.Count;
    public int Capacity => m_table.Capacity;

    public WheelTiltingData(int defaultCapacity)
    {
        m_table = new RemapTable(defaultCapacity);
        m_transforms = new TransformAccessArray(defaultCapacity);
        m_wheels = new TransformAccessArray(defaultCapacity * 4);
        m_settings = new NativeArray<Settings>(defaultCapacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        m_commands = new NativeArray<RaycastCommand>(defaultCapacity * 4, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        m_hits = new NativeArray<RaycastHit>(defaultCapacity * 4, Allocator.Persistent, NativeArrayOptions.ClearMemory);
    }

    public void Dispose()
    {
        m_table = default;
        m_transforms.Dispose();
        m_wheels.Dispose();
        m_settings.Dispose();
        m_commands.Dispose();
        m_hits.Dispose();
    }

    /// <summary>
    /// The wheels span must hold at least four entries; only the first four are stored, in order,
    /// and the wheel-plane math relies on that order.
    /// </summary>
    public RemapTable.Handle Add(Transform transform, Span<Transform> wheels, float upDistance, float rayLength, float maxRotSpeedDegrees, float maxTiltAngle)
    {
        RemapTable.Handle h = m_table.Add(out int index);

        // Grows every parallel buffer before writing settings at index, so the new slot exists.
        if (m_table.Capacity > m_transforms.length)
        {
            Resize(m_table.Capacity);
        }

        m_transforms.Add(transform);
        for (int i = 0; i < 4; i++)
        {
            m_wheels.Add(wheels[i]);
        }

        float maxTiltAngleRad = maxTiltAngle * Mathf.Deg2Rad;
        m_settings[index] = new Settings()
        {
            UpDistance = upDistance,
            MaxRotSpeedDegrees = maxRotSpeedDegrees,
            RayLenght = rayLength,
            MaxTiltAngleRad = maxTiltAngleRad,
            CosMaxTiltAngle = math.cos(maxTiltAngleRad)
        };
        return h;
    }

    public void Remove(RemapTable.Handle handle)
    {
        m_table.Remove(handle, out int removedIndex, out int swapIndex);

        m_transforms.RemoveAtSwapBack(removedIndex);
        // Removing from the highest slot down makes each swap pull the matching wheel of the last
        // object. Its four wheels land at removedIndex*4..+3 in their original order, so they stay
        // aligned with the transform that RemoveAtSwapBack moved.
        m_wheels.RemoveAtSwapBack(removedIndex * 4 + 3);
        m_wheels.RemoveAtSwapBack(removedIndex * 4 + 2);
        m_wheels.RemoveAtSwapBack(removedIndex * 4 + 1);
        m_wheels.RemoveAtSwapBack(removedIndex * 4);

        // Settings has no swap-back removal, so the moved object's entry is copied by hand.
        // Nothing needs copying when the last object is the one removed.
        if (removedIndex != swapIndex)
        {
            m_settings[removedIndex] = m_settings[swapIndex];
        }
    }

    private void Resize(int capacity)
    {
        m_transforms.Resize(capacity);
        m_wheels.Resize(capacity * 4);
        m_settings.Resize(capacity, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        // Commands and hits are rewritten every frame before use, so they are reallocated rather
        // than resized and their contents are discarded.
        m_commands.Dispose();
        m_hits.Dispose();
        m_commands = new NativeArray<RaycastCommand>(capacity * 4, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        m_hits = new NativeArray<RaycastHit>(capacity * 4, Allocator.Persistent, NativeArrayOptions.ClearMemory);
    }
}

public static class WheelTiltingSystem
{
    [BurstCompile]
    public struct BuildRaycastsJob : IJobParallelForTransform
    {
        [ReadOnly] public NativeArray<WheelTiltingData.Settings> Settings;

        [WriteOnly] public NativeArray<RaycastCommand> RaycastCommands;
        [WriteOnly] public NativeArray<RaycastHit> RaycastHits;

        /// <summary>
        /// Runs once per wheel, so index / 4 selects the owning object's settings.
        /// </summary>
        public void Execute(int index, TransformAccess transform)
        {
            var settings = Settings[index / 4];
            float3 pos = transform.position;
            // The ray starts UpDistance above the wheel and covers UpDistance + RayLenght. For
            // example, with 0.5 and 1 it starts 0.5 above the wheel and reaches 1 below it.
            float3 start = pos + math.up() * settings.UpDistance;
            Debug.DrawLine(start, start + (-math.up()) * (settings.UpDistance + settings.RayLenght), Color.red);
            RaycastCommands[index] = new RaycastCommand(start, -math.up(), new QueryParameters(Layers.MaskToolRaycast, false, QueryTriggerInteraction.Ignore), settings.RayLenght + settings.UpDistance);
            // Pre-filled hits have a zero collider ID, which SetWheelPositionJob treats as a miss.
            RaycastHits[index] = new RaycastHit() { point = pos, distance = 0f };
        }
    }

    [BurstCompile]
    public struct SetWheelPositionJob : IJobParallelForTransform
    {
        [ReadOnly] public NativeArray<WheelTiltingData.Settings> Settings;
        [ReadOnly] public NativeArray<RaycastHit> Hits;
        [ReadOnly] public NativeArray<RaycastCommand> Commands;
        public float DeltaTime;

        /// <summary>
        /// Runs once per body transform. Its four wheels' hits and commands sit at
        /// index*4..index*4+3.
        /// </summary>
        public void Execute(int index, TransformAccess transform)
        {
            var settings = Settings[index];
            Span<float3> wheelPositions = stackalloc float3[4];
            for (int i = 0; i < 4; i++)
            {
                var hit = Hits[index * 4 + i];
                // On a miss, from minus UpDistance is exactly the wheel's own position, so that
                // wheel counts as resting where it already is.
                wheelPositions[i] = hit.colliderInstanceID != 0 ? (float3)hit.point : (float3)Commands[index * 4 + i].from - math.up() * settings.UpDistance;
                DebugExtension.DrawCube(wheelPositions[i], Vector3.one * 0.1f);
            }
            float3 transformForward = transform.rotation.GetForward();

            var result = CalculateRotationFromWheels(wheelPositions, transformForward, settings.MaxTiltAngleRad, settings.CosMaxTiltAngle);

            // Turning is capped per frame. For example, at 90 degrees per second and a DeltaTime
            // of 0.02, the body turns at most 1.8 degrees toward the target.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, result, settings.MaxRotSpeedDegrees * DeltaTime);
        }
    }

    /// <summary>
    /// For each wheel i, the plane through the other three is taken with its normal flipped upward.
    /// That normal is kept only if wheel i lies on or above the plane, and the kept normals are
    /// averaged. If none are kept, world up is used.
    /// </summary>
    private static quaternion CalculateRotationFromWheels(Span<float3> wheels, float3 transformForward, float maxTiltAngle, float cosMaxTiltAngle)
    {
        float3 normal = float3.zero;
        int c = 0;
        for (int i = 0; i < 4; i++)
        {
            int j = (i + 1) % 4;
            int j2 = (i + 2) % 4;
            int j3 = (i + 3) % 4;
            float3 s = wheels[j];
            float3 cross = math.normalize(math.cross(s - wheels[j2], s - wheels[j3]));
            // If the normal points downwards, flip it
            if (math.dot(cross, new float3(0, 1, 0)) < 0)
            {
                cross *= -1f;
            }
            if (math.dot(s - wheels[i], cross) <= 0)
            {
                normal += cross;
                c++;
            }
        }
        float3 up = new float3(0,1,0);
        normal = c > 0 ? math.normalizesafe(normal) : up;

        // If the normal is pointing too far away from up, tilt it towards up
        if (math.dot(up, normal) < cosMaxTiltAngle)
        {
            // Rotating up by exactly maxTiltAngle about cross(up, normal) keeps the tilt direction
            // but limits its size. For example, with a 30 degree cap, a normal 40 degrees off up
            // becomes one 30 degrees off.
            normal = math.mul(quaternion.AxisAngle(math.normalize(math.cross(up, normal)), maxTiltAngle), up);
        }
        // Construct a rotation from the calculated normal vector and the Transform's forward vector
        return quaternion.LookRotation(Vector3.ProjectOnPlane(transformForward, normal), normal);
    }
    
    /// <summary>
    /// Shared by every caller and every job. m_handle is the last scheduled chain, which must be
    /// completed before the buffers change.
    /// </summary>
    private static WheelTiltingData m_data;
    private static JobHandle m_handle;
    
    static WheelTiltingSystem()
    {
        // Order -1 requests an early slot in Update, before other callbacks registered there with
        // a higher order.
        PlayerLoopRegistry.Register<Update>(typeof(WheelTiltingSystem), OnPlayerLoopUpdate, order: -1);
        m_data = new WheelTiltingData(32);
        m_guard = new LeakGuard();
    }

    public static RemapTable.Handle Add(Transform transform, Span<Transform> wheels, float upDistance, float rayLength, float maxRotSpeedDegrees, float maxTiltAngle)
    {
        m_handle.Complete();
        return m_data.Add(transform, wheels, upDistance, rayLength, maxRotSpeedDegrees, maxTiltAngle);
    }

    public static void Remove(RemapTable.Handle handle)
    {
        m_handle.Complete();
        m_data.Remove(handle);
    }

    private static void OnPlayerLoopUpdate()
    {
        // Skips scheduling entirely when no objects are registered.
        if (m_data.Count == 0)
        {
            return;
        }
        // Finishes last frame's chain, which was left running across the frame boundary.
        m_handle.Complete();

        var hitSetJob = new BuildRaycastsJob()
        {
            RaycastCommands = m_data.Commands,
            RaycastHits = m_data.Hits,
            Settings = m_data.SettingData,
        };
        // Read-only scheduling fits here because this job only reads wheel positions and never
        // writes a transform.
        var h0 = hitSetJob.ScheduleReadOnly(m_data.Wheels, batchSize: 1024);
        // Buffers are sized to capacity, so only the live Count*4 commands are submitted.
        var hitJob = RaycastCommand.ScheduleBatch(m_data.Commands.GetSubArray(0, m_data.Count * 4), m_data.Hits, minCommandsPerJob: 1024, h0);
        var rotJob = new SetWheelPositionJob()
        {
            Settings = m_data.SettingData,
            Hits = m_data.Hits,
            Commands = m_data.Commands,
            DeltaTime = Time.deltaTime,
        };
        // The handle is not completed here; the next update, Add or Remove completes it.
        m_handle = rotJob.Schedule(m_data.Transforms, hitJob);
    }

    /// <summary>
    /// Its finalizer disposes the shared native buffers when the instance is collected. m_guard
    /// keeps the instance reachable until then.
    /// </summary>
    private class LeakGuard
    {
        ~LeakGuard()
        {
            m_data.Dispose();
        }
    }

    private static LeakGuard m_guard;
}
