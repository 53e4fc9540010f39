/*
 * Keeps a static registry of alert listeners in native memory, plus a list of queued alerts, all
 * built from Burst-compatible structs. Each Update call hands back the best enemy target gathered
 * since the previous call, clears it and stores the listener's new position and team. ReceiveAlert
 * offers a target to one listener, which keeps it only if it is an enemy and rated better than the
 * current one. AddAlert queues alerts; a player-loop hook passes them by raw pointer to a Burst
 * function pointer and then clears the list.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.PlayerLoop;
using Random = Unity.Mathematics.Random;

[BurstCompile]
public static class EnemyAlerts
{
    /// <summary>
    /// A snapshot taken at creation, so Position is not refreshed if the target moves. The live
    /// object is looked up again by instance ID on demand.
    /// </summary>
    public struct TargetInfo
    {
        public int InstanceId;
        public TargetTags Flags;
        public TeamId Team;
        public float3 Position;
        /// <summary>
        /// Marshalling the bool as one byte keeps the struct's layout fixed for native and Burst
        /// code.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool Aggressive;
        /// <summary>
        /// The as-cast yields null when the object found is not a Target.
        /// </summary>
        public Target Target => Internals.UnityEngineUtility.FindObjectByInstanceId(InstanceId) as Target;
    }

    public struct Alert
    {
        public float3 Position;
        public float Distance;
        public TargetInfo Enemy;
    }
    
    public struct ListenerInfo
    {
        public float3 Position;
        public TeamId Team;
        public TargetInfo Target;
    }

    private static Storage<NativeArrayStorage<ListenerInfo>, ListenerInfo> m_listeners;
    private static NativeList<Alert> m_alerts;
    private static ProcessDelegate m_processAlerts;

    /// <summary>
    /// The NativeList starts with capacity 256 and grows on Add. Both native buffers are disposed
    /// before an editor domain reload, because persistent allocations are not freed automatically.
    /// </summary>
    static EnemyAlerts()
    {
        m_listeners = new Storage<NativeArrayStorage<ListenerInfo>, ListenerInfo>(new NativeArrayStorage<ListenerInfo>(64));
        m_alerts = new NativeList<Alert>(256, Allocator.Persistent);
        
        PlayerLoopRegistry.Register<UnityEngine.PlayerLoop.Update>(typeof(EnemyAlerts), ProcessAlerts, -1);
        EditorUtils.OnBeforeDomainReload(() =>
        {
            m_alerts.Dispose();
            m_listeners.Data.Dispose();
        });
    }
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Dummy call to trigger static initialize 
    }

    /// <summary>
    /// Starts with an empty target. The returned handle is the key for Update, ReceiveAlert and
    /// RemoveListener.
    /// </summary>
    public static RemapTable.Handle AddListener(Vector3 position, TeamId team)
    {
        var info = new ListenerInfo();
        info.Position = position;
        info.Team = team;
        info.Target = default;
        return m_listeners.Add(info);
    }
    public static void RemoveListener(RemapTable.Handle handle)
    {
        m_listeners.Remove(handle);
    }

    /// <summary>
    /// Consumes and resets: it returns the target gathered since the last call and then clears it,
    /// so two calls in a row give default the second time. An unknown handle gives default and
    /// null.
    /// </summary>
    public static unsafe void Update(RemapTable.Handle handle, Vector3 position, TeamId team, out TargetInfo alertTargetInfo, out Target alertTarget)
    {
        if (m_listeners.TryGetSlot(handle, out var slot))
        {
            // NativeArray's indexer returns a copy, so a ref through the raw pointer is what lets
            // the writes below land in storage.
            ref var info = ref UnsafeUtility.ArrayElementAsRef<ListenerInfo>(m_listeners.Data.Data.GetUnsafePtr(), slot);
            alertTargetInfo = info.Target;
            alertTarget = info.Target.Target;
            info.Position = position;
            info.Team = team;
            info.Target = default;
        }
        else
        {
            alertTargetInfo = default;
            alertTarget = null;
        }
    }

    public static unsafe void ReceiveAlert(RemapTable.Handle handle, Target newTarget, bool isAggressive)
    {
        if (m_listeners.TryGetSlot(handle, out var slot))
        {
            ref var info = ref UnsafeUtility.ArrayElementAsRef<ListenerInfo>(m_listeners.Data.Data.GetUnsafePtr(), slot);
            // A null newTarget becomes a default TargetInfo before the comparison.
            var target = CreateTarget(newTarget, isAggressive);
            UpdateTarget(ref info, target);
        }
    }
    
    /// <summary>
    /// A queued alert lasts only until the next ProcessAlerts run clears the list.
    /// </summary>
    public static void AddAlert(Vector3 alertPosition, float alertDistance, Target enemy, bool aggressive = false)
    {
        var alert = new Alert()
        {
            Position = alertPosition,
            Distance = alertDistance,
            Enemy = CreateTarget(enemy, aggressive),
        };
        m_alerts.Add(alert);
    }
    
    public static TargetInfo CreateTarget(Target target, bool aggressive)
    {
        if (target == null)
            return default;
        
        return new TargetInfo()
        {
            InstanceId = target.GetInstanceID(),
            Flags = target.Flags,
            Position = target.transform.position,
            Team = (TeamId)target.Team,
            Aggressive = aggressive,
        };
    }

    /// <summary>
    /// The Burst function pointer is compiled on the first run, and its Invoke delegate is cached
    /// in m_processAlerts.
    /// </summary>
    private static unsafe void ProcessAlerts()
    {
        if (m_processAlerts == null)
        {
            m_processAlerts = BurstCompiler.CompileFunctionPointer<ProcessDelegate>(ProcessAlerts).Invoke;
        }

        var listeners = m_listeners.Data.Data;
        var alerts = m_alerts;
        // m_listeners.Count, not the array length, bounds the listeners passed. Alerts are passed
        // as a read-only pointer.
        m_processAlerts((ListenerInfo*)NativeArrayUnsafeUtility.GetUnsafePtr(listeners), (Alert*)NativeListUnsafeUtility.GetUnsafeReadOnlyPtr(alerts), m_listeners.Count, alerts.Length);
        // alerts is a copy of the NativeList struct but shares its buffer, so this clears m_alerts
        // too.
        alerts.Clear();
    }

    [BurstCompile]
    [AOT.MonoPInvokeCallback(typeof(ProcessDelegate))]
    private static unsafe void ProcessAlerts([NoAlias] ListenerInfo* listeners, [NoAlias] Alert* alerts, int listenerCount, int alertCount)
    {
    }

    /// <summary>
    /// Leaves listener.Target unchanged unless both checks pass.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [BurstCompile]
    private static void UpdateTarget(ref ListenerInfo listener, in TargetInfo newTarget)
    {
        // Is target on the same team?
        if (!TeamRelations.IsEnemyOf(listener.Team, newTarget.Team))
            return;

        // Is the target better than the one we already have?
        if (TargetEvaluator.IsBetterTarget(
                listener.Position, 
                listener.Target.Position, listener.Target.Flags, listener.Target.Aggressive, 
                newTarget.Position, newTarget.Flags, newTarget.Aggressive))
        {
            listener.Target = newTarget;
        }
    }

    /// <summary>
    /// The Cdecl convention and the parameter list must match the Burst ProcessAlerts overload so
    /// that CompileFunctionPointer can bind it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private unsafe delegate void ProcessDelegate([NoAlias] ListenerInfo* listeners, [NoAlias] Alert* alerts, int listenerCount, int alertCount);
}
