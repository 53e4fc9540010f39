using System;
using System.Collections.Generic;

namespace Rock.Scheduling { }

namespace Rock.Scheduler
{
    /// <summary>Calls run at the end of the frame once their delay in game (or real) time passed, in order of time.</summary>
    public static class SchedulerHelper
    {
        private struct Entry
        {
            public double Time;
            public Action Action;
        }

        private static readonly List<Entry> m_scaled = new List<Entry>(64);
        private static readonly List<Entry> m_unscaled = new List<Entry>(16);
        private static readonly List<Entry> m_fixedScaled = new List<Entry>(16);
        private static readonly List<Entry> m_fixedUnscaled = new List<Entry>(4);

        static SchedulerHelper()
        {
            ApplicationCallbacks.EndUpdate += Update;
            ApplicationCallbacks.BeginFixedUpdate += FixedUpdate;
        }

        /// <summary>Runs the action after the delay in seconds, of real time when unscaledTime is set.</summary>
        public static void OnUpdate(float delay, Action action, bool unscaledTime = false) => Add(unscaledTime ? m_unscaled : m_scaled, delay, action, unscaledTime);

        /// <summary>Runs the action in the first fixed update after the delay in seconds, of real time when unscaledTime is set.</summary>
        public static void OnFixedUpdate(float delay, Action action, bool unscaledTime = false) => Add(unscaledTime ? m_fixedUnscaled : m_fixedScaled, delay, action, unscaledTime);

        private static void Add(List<Entry> list, float delay, Action action, bool unscaledTime)
        {
            var entry = new Entry
            {
                Time = (unscaledTime ? UnityEngine.Time.unscaledTimeAsDouble : UnityEngine.Time.timeAsDouble) + Math.Max(delay, 0f),
                Action = action,
            };
            int index = list.Count;
            while (index > 0 && list[index - 1].Time > entry.Time)
                index--;
            list.Insert(index, entry);
        }

        public static void OnUpdate<T>(float delay, ref TaskHandlerObject<T> task, bool unscaledTime = false)
        {
            OnUpdate(delay, task.Invoke, unscaledTime);
        }

        /// <summary>Runs the calls which are due.</summary>
        public static void Update()
        {
            Run(m_scaled, UnityEngine.Time.timeAsDouble);
            Run(m_unscaled, UnityEngine.Time.unscaledTimeAsDouble);
        }

        /// <summary>Runs the fixed update calls which are due.</summary>
        public static void FixedUpdate()
        {
            Run(m_fixedScaled, UnityEngine.Time.timeAsDouble);
            Run(m_fixedUnscaled, UnityEngine.Time.unscaledTimeAsDouble);
        }

        private static void Run(List<Entry> list, double now)
        {
            while (list.Count > 0 && list[0].Time <= now)
            {
                var action = list[0].Action;
                list.RemoveAt(0);
                action();
            }
        }
    }

    /// <summary>Scheduled task: an action with its state.</summary>
    public struct TaskHandlerObject<T>
    {
        public T State;
        public Action<T> Action;

        public static TaskHandlerObject<T> Create(T state, Action<T> action) => new TaskHandlerObject<T> { State = state, Action = action };

        public void Invoke() => Action(State);
    }
}

/// <summary>Delayed calls on objects, skipped when the object was destroyed or the version changed meanwhile.</summary>
public static class SchedulingExtensions
{
    public delegate ref long VersionGetter<T>(T obj);

    /// <summary>Calls the action with the object after the delay (real time when unscaledTime is set), if it still exists.</summary>
    public static void OnUpdate<T>(this T obj, float delay, Action<T> action, bool unscaledTime = false) where T : class
    {
        Rock.Scheduler.SchedulerHelper.OnUpdate(delay, () =>
        {
            if (IsAlive(obj))
                action(obj);
        }, unscaledTime);
    }

    /// <summary>Calls the action with the object in the first fixed update after the delay, if it still exists.</summary>
    public static void OnFixedUpdate<T>(this T obj, float delay, Action<T> action, bool unscaledTime = false) where T : class
    {
        Rock.Scheduler.SchedulerHelper.OnFixedUpdate(delay, () =>
        {
            if (IsAlive(obj))
                action(obj);
        }, unscaledTime);
    }

    /// <summary>Calls the action after the delay unless the version changed meanwhile (scheduling increments it).</summary>
    public static void OnUpdate<T>(this T obj, float delay, Action<T> action, VersionGetter<T> version, bool unscaledTime = false) where T : class
    {
        long scheduled = ++version(obj);
        Rock.Scheduler.SchedulerHelper.OnUpdate(delay, () =>
        {
            if (IsAlive(obj) && version(obj) == scheduled)
                action(obj);
        }, unscaledTime);
    }

    private static bool IsAlive(object obj) => obj is UnityEngine.Object unityObject ? unityObject != null : obj != null;
}
