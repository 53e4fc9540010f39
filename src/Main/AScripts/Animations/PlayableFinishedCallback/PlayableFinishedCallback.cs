using UnityEngine.Playables;

/// <summary>
/// Sits above one input playable and pushes a notification to the output when the input has played to its duration,
/// and another when it has played back (negative speed) to its start.
/// </summary>
public class PlayableFinishedCallback : PlayableBehaviour
{
    private readonly Notification m_finished;
    private readonly Notification m_reverseFinished;
    private double m_lastTime;

    public PlayableFinishedCallback() { }

    public PlayableFinishedCallback(Notification finished, Notification reverseFinished)
    {
        m_finished = finished;
        m_reverseFinished = reverseFinished;
    }

    public static ScriptPlayable<PlayableFinishedCallback> Create(PlayableGraph graph, Playable input, PlayableFinishedCallback template)
    {
        // Each playable gets its own copy of the template: the time seen last is per playable.
        var playable = ScriptPlayable<PlayableFinishedCallback>.Create(graph, new PlayableFinishedCallback(template.m_finished, template.m_reverseFinished), 1);
        playable.ConnectInput(0, input, 0, 1f);
        // It stands for its input: same duration, and its time set is the input's.
        playable.SetDuration(input.GetDuration());
        playable.SetPropagateSetTime(true);
        return playable;
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        var input = playable.GetInput(0);
        double time = input.GetTime(), duration = input.GetDuration();

        if (m_finished != null && m_lastTime < duration && time >= duration)
            info.output.PushNotification(playable, m_finished);
        else if (m_reverseFinished != null && m_lastTime > 0 && time <= 0)
            info.output.PushNotification(playable, m_reverseFinished);

        m_lastTime = time;
    }
}
