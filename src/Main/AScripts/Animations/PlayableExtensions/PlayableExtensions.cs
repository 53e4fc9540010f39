using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using Engine = UnityEngine.Playables.PlayableExtensions;

/// <summary> Built-in playable notifications, clip playables with a finite duration, looping, restart and stop. </summary>
public static class PlayableExtensions
{
    public static readonly Notification NotificationStarted = new Notification("Started");
    public static readonly Notification NotificationPaused = new Notification("Paused");
    public static readonly Notification NotificationFinished = new Notification("Finished");
    public static readonly PlayableFinishedCallback FinishedCallback = new PlayableFinishedCallback(NotificationFinished, null);

    /// <summary> Clip playable that ends (is finished) when the clip has played once. </summary>
    public static AnimationClipPlayable CreatePlayable(this AnimationClip clip, PlayableGraph graph)
    {
        var playable = AnimationClipPlayable.Create(graph, clip);
        Engine.SetDuration(playable, clip.length);
        return playable;
    }

    public static void EnableLooping(this AnimationClipPlayable playable) => Engine.SetDuration(playable, double.MaxValue);

    /// <summary> Lets the loop being played finish, then the playable ends. </summary>
    public static void DisableLooping(this AnimationClipPlayable playable, double length) =>
        Engine.SetDuration(playable, (Math.Floor(Engine.GetTime(playable) / length) + 1) * length);

    public static void SetDuration(this AnimationClipPlayable playable, double value) => Engine.SetDuration(playable, value);
    public static double GetTime(this Playable playable) => Engine.GetTime(playable);
    public static double GetDuration(this Playable playable) => Engine.GetDuration(playable);
    public static double GetSpeed(this Playable playable) => Engine.GetSpeed(playable);

    public static void Restart(this Playable playable)
    {
        Engine.SetTime(playable, 0);
        Engine.Play(playable);
    }

    public static void Stop(this Playable playable)
    {
        Engine.Pause(playable);
        Engine.SetTime(playable, 0);
    }
}
