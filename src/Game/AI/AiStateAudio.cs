/*
 * Plays a random voice clip for each AI state event, with a minimum gap of silence between clips.
 * Clips are picked with the Rng owned by the AiStateEventForward on the same object, and every
 * event makes exactly one Rng call, in either branch.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Random = Unity.Mathematics.Random;

public class AiStateAudio : EventHandlerBehaviour<AiStateEvent>
{
    [SerializeField] private float m_minimumSilence = 2;
    /// <summary>
    /// Each entry maps one state to its clips. TryGetClips uses the first entry whose State
    /// matches, so a later duplicate is never reached.
    /// </summary>
    [SerializeField] private Element[] m_elements = EmptyArray<Element>.Value;
    
    [NotNull, SerializeField] private AiStateEventForward m_forward;
    [NotNull, SerializeField] private AudioSource m_source;

    private float m_lastPlay;

    protected override void OnEvent(AiStateEvent args)
    {
        if (DevSettings.Instance.DebugAudio)
        {
            var target = args.Target != null ? args.Target.gameObject.name : String.Empty;
            Debug.Log($"AI State {args.State}, {target} set for {Events.gameObject.name}", Events.gameObject);
        }

        // unscaledTime ignores time scale, so the gap is in real seconds. Because m_lastPlay
        // starts at 0, nothing plays in the first m_minimumSilence seconds. With a gap of 2 and a
        // last play at 10.0, an event at 11.5 is skipped and one at 12.1 plays.
        if (Time.unscaledTime - m_lastPlay > m_minimumSilence && TryGetClips(args.State, out var clips))
        {
            var clip = clips[m_forward.Rng.NextInt(0, clips.Count)];
            if (DevSettings.Instance.DebugAudio)
            {
                Debug.Log($"Playing AI Voice {clip.name}", gameObject);
            }
            m_source.PlayOneShot(clip);
            m_lastPlay = Time.unscaledTime;
        }
        else
        {
            // Skip values to keep RNGs aligned across the network
            m_forward.Rng.NextInt();
        }
    }

    private bool TryGetClips(AiStateEnum state, out ArrayReader<AudioClip> result)
    {
        foreach (var element in m_elements)
        {
            if (element.State == state)
            {
                result = element.Clips;
                // An entry with no clips reports false, which also keeps NextInt(0, Count) from
                // getting an empty range.
                return result.Count > 0;
            }
        }

        result = EmptyArray<AudioClip>.Value;
        return false;
    }

    [Serializable]
    public struct Element
    {
        public AiStateEnum State;
        [NotNull]
        public AudioClip[] Clips;
    }
}
