/*
 * Plays a random voice clip repeatedly while the AI is in a state listed in the element table.
 * Each state event reseeds a local generator from the forwarder's generator and looks up the first
 * element for that state. When the matched index changes, the countdown restarts; Update then
 * plays a clip and rearms it.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using Random = Unity.Mathematics.Random;

public class AiStateAudioRepeat : EventHandlerBehaviour<AiStateEvent>
{
    [SerializeField] 
    private Element[] m_elements = EmptyArray<Element>.Value;
    
    [NotNull, SerializeField] 
    private AiStateEventForward m_forward;
    [NotNull, SerializeField] 
    private AudioSource m_source;

    /// <summary>
    /// -1 means no element matches the current state.
    /// </summary>
    private int m_index = -1;
    private Random m_rng;
    /// <summary>
    /// MaxValue keeps Update from reaching zero until a matching state arrives.
    /// </summary>
    private float m_playIn = float.MaxValue;

    private void Update()
    {
        m_playIn -= Time.deltaTime;
        if (m_playIn <= 0)
        {
            var current = m_elements[m_index];
            if (current.Clips.Length > 0)
            {
                var clip = current.Clips[m_rng.NextInt(0, current.Clips.Length)];
                if (DevSettings.Instance.DebugAudio)
                {
                    Debug.Log($"Playing AI Voice Repeat {clip.name}", gameObject);
                }
                m_source.PlayOneShot(clip);
            }
            // Rearms even when the element has no clips, so an empty element just waits another
            // period.
            m_playIn = current.GetRandomPeriod(ref m_rng);
        }
    }

    protected override void OnEvent(AiStateEvent args)
    {
        m_rng = new Random(m_forward.Rng.NextUInt());
        
        var index = GetIndex(args.State);
        // A repeated state keeps the running countdown, so frequent identical events do not
        // postpone playback.
        if (index != m_index)
        {
            m_index = index;
            m_playIn = m_index >= 0 ? m_elements[m_index].GetRandomPeriod(ref m_rng) : float.MaxValue;
        }
    }

    private int GetIndex(AiStateEnum state)
    {
        for (var i = 0; i < m_elements.Length; i++)
        {
            if (m_elements[i].State == state)
            {
                return i;
            }
        }

        // On no match the caller parks the timer at MaxValue.
        return -1;
    }

    [Serializable]
    public struct Element
    {
        public AiStateEnum State;
        public float MinPeriod;
        public float MaxPeriod;
        [NotNull]
        public AudioClip[] Clips;

        public float GetRandomPeriod(ref Random rng)
        {
            // For example, MinPeriod 2 and MaxPeriod 5 give a delay of at least 2 and under 5
            // seconds.
            return rng.NextFloat(MinPeriod, MaxPeriod);
        }
    }
}
