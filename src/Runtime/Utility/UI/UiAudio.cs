/*
 * The Play overloads fill in missing volume and cooldown values from the global UiAudioDefinition
 * and all lead to the five-argument Play. That Play sounds a clip only when the clip is non-null,
 * a usable source exists on the current EventSystem, and the clip's cooldown has passed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Audio;

using Object = UnityEngine.Object;

/// <summary>
/// The UI Audio Manager is a helper static class that automatically adds an AudioSource component to the current EventSystem
/// and plays UI sounds through it as long as an EventSystem is present
/// </summary>
public static class UiAudioManager
{
    public static UiAudioDefinition Definition => GlobalConfig<UiAudioDefinition>.Value;


    // Contains the time each sound effect was last played
    private static Dictionary<AudioClip, double> m_lastPlayTime = new Dictionary<AudioClip, double>(8);

    // Audiosource spawned by UiAudioManager
    private static AudioSource m_source;

    /// <summary>
    /// Cooldowns are per clip, across all callers. The time is recorded only when a play is
    /// allowed, so blocked attempts don't extend the wait. Real time since startup ignores the time
    /// scale.
    /// </summary>
    private static bool UpdatePlayTime(AudioClip clip, float cooldown)
    {
        if (!m_lastPlayTime.TryGetValue(clip, out double lastPlayTime) ||
            Time.realtimeSinceStartupAsDouble >= lastPlayTime + cooldown)
        {
            m_lastPlayTime[clip] = Time.realtimeSinceStartupAsDouble;
            return true;
        }

        return false;
    }

    private static bool TryGetSource(out AudioSource source)
    {
        if (EventSystem.current == null || !EventSystem.current.gameObject.activeInHierarchy)
        {
            source = null;
            return false;
        }

        // The cached source is replaced when the current EventSystem object changes or the source
        // has been destroyed.
        if (m_source == null || EventSystem.current.gameObject != m_source.gameObject)
        {
            m_source = EventSystem.current.gameObject.GetOrAddComponent<AudioSource>();
            // Ignoring listener pause lets UI sounds play while the AudioListener is paused.
            m_source.ignoreListenerPause = true;
            m_source.bypassReverbZones = true;

            // A mixer group already set on an existing AudioSource is kept.
            if (m_source.outputAudioMixerGroup == null)
            {
                m_source.outputAudioMixerGroup = Definition.MixerGroup;
            }
        }

        source = m_source;
        // An existing but disabled source blocks playback.
        return source.isActiveAndEnabled;
    }

    public static void Play(AudioClip clip, float volume = 1)
    {
        var definition = Definition;
        Play(clip, volume, definition.RelativeCooldown, definition.Cooldown, definition.BaseVolume);
    }

    public static void Play(AudioClip clip, float volume, float relativeCooldown, float absCooldown = 0)
    {
        Play(clip, volume, relativeCooldown, absCooldown, Definition.BaseVolume);
    }

    public static void Play(AudioClip clip, float volume, float relativeCooldown, float absCooldown, float baseVolume)
    {
        if (clip != null && TryGetSource(out AudioSource source) &&
            UpdatePlayTime(clip, absCooldown + (relativeCooldown * clip.length)))
        {
            source.PlayOneShot(clip, baseVolume * volume);
        }
    }
}
