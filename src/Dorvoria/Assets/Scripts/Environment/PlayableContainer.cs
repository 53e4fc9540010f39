/*
 * Drives a set of timeline directors as one: playing starts each of them, and setting the time
 * moves and evaluates all of them.
 */
using UnityEngine;
using UnityEngine.Playables;

/// <summary> Plays its directors together and puts them at one time. </summary>
public class PlayableContainer : MonoBehaviour
{
    [NotNull, SerializeField] private PlayableDirector[] m_directors = EmptyArray<PlayableDirector>.Value;

    public double Time
    {
        get => m_directors.Length > 0 ? m_directors[0].time : 0;
        set
        {
            foreach (var director in m_directors)
            {
                director.time = value;
                // Evaluate applies the new time right away, so the scene shows it even while the
                // directors are not playing.
                director.Evaluate();
            }
        }
    }

    public void Play()
    {
        foreach (var director in m_directors)
            director.Play();
    }
}
