/*
 * Wraps the deploy and pack timeline directors, exposing time and progress for each and switching
 * which one plays. A director in the paused state counts as finished and reports its full
 * duration.
 */
using UnityEngine;
using UnityEngine.Playables;

[DisallowMultipleComponent]
public class WagonEffects : MonoBehaviour
{
    [NotNull, SerializeField] private PlayableDirector m_deployEffect;
    [NotNull, SerializeField] private PlayableDirector m_packEffect;

    /// <summary>
    /// A paused director reads as at its end, so progress is 1. Example: a duration of 2 playing at
    /// 0.5 gives progress 0.25.
    /// </summary>
    public float DeployTime => m_deployEffect.state != PlayState.Paused ? (float)m_deployEffect.time : (float)m_deployEffect.duration;
    public float DeployDuration => (float)m_deployEffect.duration;
    public float DeployProgress => DeployTime / DeployDuration;
    public float PackTime => m_packEffect.state != PlayState.Paused ? (float)m_packEffect.time : (float)m_packEffect.duration;
    public float PackDuration => (float)m_packEffect.duration;
    public float PackProgress => PackTime / PackDuration;

    public bool HasFinished(bool deploy)
    {
        var playable = deploy ? m_deployEffect : m_packEffect;
        return playable.state == PlayState.Paused || playable.time >= playable.duration;
    }

    public void SetState(bool deploy, float time)
    {
        var playable = deploy ? m_deployEffect : m_packEffect;
        (deploy ? m_packEffect : m_deployEffect).Stop();
        playable.Play();
        playable.time = System.Math.Min(time, playable.duration);
    }

    [Button(mode: ButtonMode.InEditModeOnly)]
    public void Editor_SetPacked()
    {
        // Rebuilding and rebinding lets Evaluate apply the final frame in edit mode without
        // playing.
        m_packEffect.RebuildGraph();
        m_packEffect.RebindPlayableGraphOutputs();
        m_packEffect.time = m_packEffect.duration;
        m_packEffect.Evaluate();
    }
    
    [Button(mode: ButtonMode.InEditModeOnly)]
    public void Editor_SetDeployed()
    {
        m_deployEffect.RebuildGraph();
        m_deployEffect.RebindPlayableGraphOutputs();
        m_deployEffect.time = m_deployEffect.duration;
        m_deployEffect.Evaluate();
    }
}
