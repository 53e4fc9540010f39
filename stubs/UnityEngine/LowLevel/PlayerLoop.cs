// Stand-in for the Unity engine (UnityEngine.LowLevel.PlayerLoop, PlayerLoopSystem and the UnityEngine.PlayerLoop phase
// types): the frame's systems as a tree; PlayerLoopRunner walks the current one every frame, runs the built-in script
// phases where their marker types stand and calls each system's updateDelegate.
using System;

namespace UnityEngine.LowLevel
{
    /// <summary>
    /// Unity's PlayerLoopSystem also carries native update and loop-condition function pointers,
    /// which this stub leaves out.
    /// </summary>
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();
        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;
        public override string ToString() => type?.Name;
    }

    public class PlayerLoop
    {
        private static PlayerLoopSystem? s_Current;

        /// <summary>
        /// The tree holds only a few of Unity's built-in subsystems, none with an update delegate,
        /// while Unity's default loop lists many more under each phase.
        /// </summary>
        public static PlayerLoopSystem GetDefaultPlayerLoop()
        {
            PlayerLoopSystem S(Type t, params Type[] subs) => new PlayerLoopSystem { type = t, subSystemList = Array.ConvertAll(subs, s => new PlayerLoopSystem { type = s }) };
            return new PlayerLoopSystem
            {
                subSystemList = new[]
                {
                    S(typeof(UnityEngine.PlayerLoop.Initialization)),
                    S(typeof(UnityEngine.PlayerLoop.EarlyUpdate), typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading)),
                    S(typeof(UnityEngine.PlayerLoop.FixedUpdate), typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate), typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)),
                    S(typeof(UnityEngine.PlayerLoop.PreUpdate)),
                    S(typeof(UnityEngine.PlayerLoop.Update), typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate), typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate)),
                    S(typeof(UnityEngine.PlayerLoop.PreLateUpdate), typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)),
                    S(typeof(UnityEngine.PlayerLoop.PostLateUpdate)),
                }
            };
        }

        public static PlayerLoopSystem GetCurrentPlayerLoop() => s_Current ?? (s_Current = GetDefaultPlayerLoop()).Value;
        public static void SetPlayerLoop(PlayerLoopSystem loop) => s_Current = loop;
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization { }
    public struct EarlyUpdate { public struct UpdatePreloading { } }
    public struct FixedUpdate { public struct ScriptRunBehaviourFixedUpdate { } public struct ScriptRunDelayedFixedFrameRate { } }
    public struct PreUpdate { }
    public struct Update { public struct ScriptRunBehaviourUpdate { } public struct ScriptRunDelayedDynamicFrameRate { } }
    public struct PreLateUpdate { public struct ScriptRunBehaviourLateUpdate { } }
    public struct PostLateUpdate { }
}
