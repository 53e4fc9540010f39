// Stand-in for the Unity engine's player loop: PlayerLoopRunner is the stand-in's own entry (not a Unity API) that the
// start calls: it runs [RuntimeInitializeOnLoadMethod]s in Unity's order and runs frames of a fixed 1/60 s (Start,
// FixedUpdate, Update, coroutines, LateUpdate, end-of-frame destroys, the systems of UnityEngine.LowLevel.PlayerLoop)
// until Application.Quit or a frame count. Time is the clock it advances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;
using Loop = UnityEngine.PlayerLoop;

namespace UnityEngine
{
    public static class PlayerLoopRunner
    {
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<(Object obj, double at)> s_Destroy = new List<(Object, double)>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        internal static bool s_QuitRequested;
        private static bool s_ShutDown;

        // The game's [RuntimeInitializeOnLoadMethod]s of one load type, as the player runs them at start-up.
        private static void RunInitializeMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var m in types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (a == null || a.loadType != loadType || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // Starts the player: the first scene (empty, named by its path) with the objects createSceneObjects makes in it.
        public static void Boot(Assembly gameAssembly, string firstScenePath, Action createSceneObjects)
        {
            RunInitializeMethods(gameAssembly, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializeMethods(gameAssembly, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInitializeMethods(gameAssembly, RuntimeInitializeLoadType.BeforeSplashScreen);
            var scene = SceneManager.BeginFirstScene(firstScenePath);
            RunInitializeMethods(gameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            createSceneObjects?.Invoke();
            SceneManager.FinishLoad(scene, LoadSceneMode.Single);
            RunInitializeMethods(gameAssembly, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // Runs frames until Application.Quit or maxFrames (negative: no limit), then shuts the player down; returns the frames run.
        public static int Run(int maxFrames)
        {
            int n = 0;
            while (!s_QuitRequested && (maxFrames < 0 || n < maxFrames)) { RunFrame(); n++; }
            Shutdown();
            return n;
        }

        public static bool QuitRequested => s_QuitRequested;

        public static void RunFrame()
        {
            Time.BeginFrame();
            var loop = LowLevel.PlayerLoop.GetCurrentPlayerLoop();
            foreach (var system in loop.subSystemList ?? new PlayerLoopSystem[0])
            {
                if (system.type == typeof(Loop.FixedUpdate))
                {
                    while (Time.BeginFixedStep()) { RunSystem(system); Time.EndFixedStep(); }
                }
                else RunSystem(system);
            }
            ProcessDestroys();
            ResumeCoroutines(typeof(WaitForEndOfFrame));
        }

        private static readonly Dictionary<Type, Action> s_Builtins = new Dictionary<Type, Action>
        {
            [typeof(Loop.EarlyUpdate.UpdatePreloading)] = CompleteOperations,
            [typeof(Loop.FixedUpdate.ScriptRunBehaviourFixedUpdate)] = () => { RunStarts(); ForEachBehaviour(b => b.m_FixedUpdate); },
            [typeof(Loop.FixedUpdate.ScriptRunDelayedFixedFrameRate)] = () => ResumeCoroutines(typeof(WaitForFixedUpdate)),
            [typeof(Loop.Update.ScriptRunBehaviourUpdate)] = () => { RunStarts(); ForEachBehaviour(b => b.m_Update); },
            [typeof(Loop.Update.ScriptRunDelayedDynamicFrameRate)] = () => ResumeCoroutines(null),
            [typeof(Loop.PreLateUpdate.ScriptRunBehaviourLateUpdate)] = () => ForEachBehaviour(b => b.m_LateUpdate),
        };

        private static void RunSystem(PlayerLoopSystem system)
        {
            if (system.type != null && s_Builtins.TryGetValue(system.type, out var builtin)) builtin();
            if (system.updateDelegate != null)
            {
                try { system.updateDelegate(); } catch (Exception e) { Debug.LogException(e); }
            }
            if (system.subSystemList != null) foreach (var sub in system.subSystemList) RunSystem(sub);
        }

        // Behaviours with an update message, kept in script execution order ([DefaultExecutionOrder]), then creation order.
        internal static void Register(MonoBehaviour b)
        {
            if (b.m_Update == null && b.m_LateUpdate == null && b.m_FixedUpdate == null) return;
            int order = Order(b.GetType()), i = s_Behaviours.Count;
            while (i > 0 && Order(s_Behaviours[i - 1].GetType()) > order) i--;
            s_Behaviours.Insert(i, b);
        }

        private static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();
        private static int Order(Type t)
        {
            if (!s_Order.TryGetValue(t, out int o)) s_Order[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return o;
        }
        internal static void QueueStart(MonoBehaviour b) => s_StartQueue.Add(b);
        internal static void QueueOperation(AsyncOperation op) => s_Operations.Add(op);

        private static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                var batch = s_StartQueue.ToArray(); s_StartQueue.Clear();
                foreach (var b in batch) if (!b.m_Destroyed) b.RunStart();
            }
        }

        private static void ForEachBehaviour(Func<MonoBehaviour, Action> message)
        {
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !b.m_Started || !b.isActiveAndEnabled) continue;
                var a = message(b); if (a == null) continue;
                try { a(); } catch (Exception e) { Debug.LogException(e, b); }
            }
        }

        private static void CompleteOperations()
        {
            foreach (var op in s_Operations.ToArray())
            {
                bool done;
                try { done = op.TryComplete(); } catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) s_Operations.Remove(op);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) => s_Destroy.Add((obj, Time.timeAsDouble + delay));

        private static void ProcessDestroys()
        {
            foreach (var d in s_Destroy.ToArray())
            {
                if (d.at > Time.timeAsDouble + 1e-6) continue;
                s_Destroy.Remove(d);
                try { Object.DestroyNow(d.obj); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        // --- coroutines ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_Owner = owner };
            co.m_Stack.Push(routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            foreach (var co in s_Coroutines.ToArray())
                if (co.m_Owner == owner && (routine == null || co == routine)) Finish(co);
        }

        private static void Finish(Coroutine co) { co.m_Done = true; s_Coroutines.Remove(co); }

        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); return; }
                if (!moved) { co.m_Stack.Pop(); continue; }
                var current = top.Current;
                if (current is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_Wait = current;
                co.m_Frame = Time.frameCount;
                if (current is WaitForSeconds w) co.m_ResumeAt = Time.timeAsDouble + w.m_Seconds;
                return;
            }
        }

        private static void ResumeCoroutines(Type phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                // This check ends coroutines only when the owner is missing or destroyed; whether
                // the owner is active is not tested here, while Unity also stops a behaviour's
                // coroutines when its GameObject is deactivated.
                if (co.m_Owner is null || co.m_Owner.m_Destroyed) { Finish(co); continue; }
                if (Ready(co, phase)) Step(co);
            }
        }

        private static bool Ready(Coroutine co, Type phase)
        {
            var w = co.m_Wait;
            if (phase != null) return w != null && w.GetType() == phase;
            switch (w)
            {
                case WaitForEndOfFrame _: case WaitForFixedUpdate _: return false;
                case WaitForSeconds _: return co.m_Frame < Time.frameCount && Time.timeAsDouble >= co.m_ResumeAt - 1e-6;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return co.m_Frame < Time.frameCount;
            }
        }

        // --- quitting ---
        internal static void RequestQuit() => s_QuitRequested = true;

        private static void Shutdown()
        {
            if (s_ShutDown) return;
            s_ShutDown = true;
            foreach (var b in Object.FindAll(typeof(MonoBehaviour), false).Cast<MonoBehaviour>().ToArray()) b.SendMessageInternal("OnApplicationQuit");
            PlayerPrefs.Save();
            foreach (var go in Object.FindAll(typeof(GameObject), true).Cast<GameObject>().Where(g => g.transform.parent is null).ToArray()) Object.DestroyNow(go);
        }
    }
}
