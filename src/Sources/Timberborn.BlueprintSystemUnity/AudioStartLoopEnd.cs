/*
 * Sequences three AudioSources as start, loop and end sounds, with volume crossfades between them.
 * Enabling starts or resumes the start sound, and disabling fades into the end sound; once the
 * start sound has m_crossFade seconds or less left, the loop begins and takes over. The fading
 * runs from a shared static queue that is processed once per frame on
 * ApplicationCallbacks.EndLateUpdate, and each instance stays queued while its sequence or any of
 * its fades is still in progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioStartLoopEnd : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private AudioSource m_start;

    [NotNull]
    [SerializeField]
    private AudioSource m_loop;

    [NotNull]
    [SerializeField]
    private AudioSource m_end;

    [SerializeField]
    [Tooltip("Crossfade duration in seconds")]
    private float m_crossFade = 1f;

    [SerializeField]
    [Tooltip("Crossfade duration in seconds for START->END and LOOP->END")]
    private float m_endCrossfade = 1f;

    private AudioCrossfade m_startFade;

    private AudioCrossfade m_loopFade;

    private AudioCrossfade m_endFade;

    /// <summary>
    /// Set while the instance sits in m_running, so it is queued at most once.
    /// </summary>
    private bool m_inQueue;

    private static Queue<AudioStartLoopEnd> m_running = new Queue<AudioStartLoopEnd>(128);

    static AudioStartLoopEnd()
    {
        ApplicationCallbacks.EndLateUpdate += OnStaticUpdate;
    }

    private void Awake()
    {
        m_startFade = new AudioCrossfade(m_start);
        m_loopFade = new AudioCrossfade(m_loop);
        m_endFade = new AudioCrossfade(m_end);
    }

    private void OnEnable()
    {
        if (m_loop.isPlaying)
        {
            FadeTo(m_loop, m_crossFade);
        }
        else if (m_start.isPlaying)
        {
            FadeTo(m_start, m_crossFade);
        }
        else if (m_start.isActiveAndEnabled)
        {
            m_start.Play();
            // The start sound begins at full volume instead of fading in.
            m_start.volume = m_startFade.MaxVolume;
            FadeTo(m_start, m_crossFade);
        }
        Enqueue(this);
    }

    private void OnDisable()
    {
        if (m_end.isActiveAndEnabled && !m_end.isPlaying)
        {
            m_end.Play();
            // The end sound starts silent and fades in while the other two fade out.
            m_end.volume = 0f;
        }
        FadeTo(m_end, m_endCrossfade);
        Enqueue(this);
    }

    /// <summary>
    /// The given source fades towards 1 and the other two towards 0, all at 1/fadeDuration per
    /// second; for example, a 2-second fade moves 0.5 per second.
    /// </summary>
    private void FadeTo(AudioSource source, float fadeDuration)
    {
        float fadeSpeed = 1f / fadeDuration;
        m_startFade.FadeSpeed((m_startFade.Source == source) ? 1 : 0, fadeSpeed);
        m_loopFade.FadeSpeed((m_loopFade.Source == source) ? 1 : 0, fadeSpeed);
        m_endFade.FadeSpeed((m_endFade.Source == source) ? 1 : 0, fadeSpeed);
    }

    private bool UpdateFades()
    {
        float deltaTime = Time.deltaTime;
        // The non-short-circuit | updates every playing source each frame, and the result is true
        // if any of those updates returns true.
        return (m_start.isPlaying && m_startFade.Update(deltaTime)) | (m_loop.isPlaying && m_loopFade.Update(deltaTime)) | (m_end.isPlaying && m_endFade.Update(deltaTime));
    }

    private bool UpdateFade()
    {
        // A destroyed component compares equal to null, so returning false drops it from the
        // queue.
        if (this == null)
        {
            return false;
        }
        bool result = false;
        if (base.isActiveAndEnabled)
        {
            float startRemaining = (m_start.isPlaying ? (float)m_start.GetRemainingLength() : 0f);
            // While more than m_crossFade seconds of the start sound remain, polling continues;
            // otherwise the loop is started and crossfaded in.
            if (startRemaining > m_crossFade)
            {
                result = true;
            }
            else if (m_loop.isActiveAndEnabled && !m_loop.isPlaying)
            {
                m_loop.Play();
                FadeTo(m_loop, m_crossFade);
            }
        }
        return UpdateFades() | result;
    }

    private static void Enqueue(AudioStartLoopEnd component)
    {
        if (!component.m_inQueue)
        {
            component.m_inQueue = true;
            m_running.Enqueue(component);
        }
    }

    private static void OnStaticUpdate()
    {
        // Only the entries present at the start of the pass are processed, so instances
        // re-enqueued during it wait until the next frame.
        int count = m_running.Count;
        for (int i = 0; i < count; i++)
        {
            AudioStartLoopEnd audioStartLoopEnd = m_running.Dequeue();
            audioStartLoopEnd.m_inQueue = audioStartLoopEnd.UpdateFade();
            if (audioStartLoopEnd.m_inQueue)
            {
                m_running.Enqueue(audioStartLoopEnd);
            }
        }
    }

    [Validate]
    protected ValidationErrors ValidateSources()
    {
        return ValidationErrors.None + Validate(m_start, looping: false, "Start") + Validate(m_loop, looping: true, "Loop") + Validate(m_end, looping: false, "End");
    }

    private static ValidationErrors Validate(AudioSource source, bool looping, string debugName)
    {
        ValidationErrors validationErrors = ValidationErrors.None;
        if (source != null)
        {
            if (source.loop != looping)
            {
                validationErrors += ValidationErrors.Create(debugName + " AudioSource must have Loop " + (looping ? "on" : "off"), canFix: true);
            }
            if (source.playOnAwake)
            {
                validationErrors += ValidationErrors.Create(debugName + " AudioSource must have PlayOnAwake off", canFix: true);
            }
            // When the validator asks for fixes, both settings are corrected together, with undo
            // recorded.
            if (validationErrors.HasErrors && ValidateAttribute.ApplyFix)
            {
                EditorUtils.RecordUndo(source, "Fix AudioSource settings");
                source.loop = looping;
                source.playOnAwake = false;
                EditorUtils.SetDirty(source);
            }
        }
        return validationErrors;
    }
}
