/*
 * Builds and controls a PlayableGraph that mixes looping audio clips into one AudioSource. Each
 * clip feeds an input of an AudioMixerPlayable. The mixer feeds an AudioCrossfadePlayable, whose
 * behaviour moves the input weights over time, and that playable is the audio output's source.
 * Create must run before the other calls. Crossfade and Switch start the graph for a non-negative
 * index and hand the request to the behaviour, which stops the graph itself once a fade to silence
 * completes.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;

public class AudioCrossfadeGraph
{
    private PlayableGraph m_graph;
    private AudioClipPlayable[] m_clipPlayables;
    private AudioMixerPlayable m_mixerPlayable;
    private AudioPlayableOutput m_output;
    private AudioCrossfadePlayable m_crossfadeBehaviour;
    private ScriptPlayable<AudioCrossfadePlayable> m_crossfadePlayable;

    public bool     IsPlaying           => m_graph.IsValid() && m_graph.IsPlaying();
    public double   Time                => m_crossfadePlayable.GetTime();
    public PlayableGraph Graph          => m_graph;
    public AudioMixerPlayable Mixer     => m_mixerPlayable;
    public ArrayReader<AudioClipPlayable> ClipPlayables => m_clipPlayables;        // The playables playing each AudioClip directly
    public ScriptPlayable<AudioCrossfadePlayable> CallbackPlayable => m_crossfadePlayable;
    public int CurrentClipIndex => m_crossfadeBehaviour.CurrentIndex;
    public PlayableOutput Output => m_output;

    public void Create(AudioSource audioSource, AudioClip[] clips)
    {
        Destroy();

        m_graph = PlayableGraph.Create("AudioCrossfadeGraph");
        // Graph time follows the audio DSP clock rather than game time, so fades stay in step with
        // the audio output.
        m_graph.SetTimeUpdateMode(DirectorUpdateMode.DSPClock);
        m_graph.Stop();
            
        m_mixerPlayable = AudioMixerPlayable.Create(m_graph, clips.Length, false);
        m_clipPlayables = new AudioClipPlayable[clips.Length];
        for (int i = 0; i < clips.Length; i++)
        {
            m_clipPlayables[i] = AudioClipPlayable.Create(m_graph, clips[i], true);
            m_mixerPlayable.ConnectInput(i, m_clipPlayables[i], 0, i == 0 ? 1 : 0);
            // This overrides the weight given in ConnectInput, so every input starts silent until
            // Crossfade or Switch raises one.
            m_mixerPlayable.SetInputWeight(i, 0);
        }

        m_crossfadePlayable = AudioCrossfadePlayable.Create(m_graph, m_mixerPlayable);
        m_crossfadeBehaviour = m_crossfadePlayable.GetBehaviour();

        m_output = AudioPlayableOutput.Create(m_graph, "AudioCrossfade", audioSource);
        m_output.SetSourcePlayable(m_crossfadePlayable);
    }
    
    public void Destroy()
    {
        // Does nothing before Create or after an earlier Destroy, because a destroyed graph is no
        // longer valid.
        if (m_graph.IsValid())
        {
            m_graph.Stop();
            m_graph.Evaluate();
            m_graph.Destroy();
        }
    }

    public void Crossfade(int clipIndex, float fadeDuration, bool randomStartTime = false)
    {
        // A negative index means fading to silence, so the graph is not started for it.
        if (clipIndex >= 0 && !m_graph.IsPlaying())
            m_graph.Play();
        m_crossfadeBehaviour.Crossfade(clipIndex, fadeDuration, randomStartTime);
    }

    public void FadeOut(float fadeDuration)
    {
        Crossfade(-1, fadeDuration);
    }

    public void Switch(int clipIndex, bool randomStartTime = false)
    {
        if (clipIndex >= 0 && !m_graph.IsPlaying())
            m_graph.Play();
        m_crossfadeBehaviour.Switch(clipIndex, randomStartTime);
    }

    public void Play()
    {
        if (!m_graph.IsPlaying())
            m_graph.Play();
    }

    public void Pause()
    {
        if (m_graph.IsPlaying())
            m_graph.Stop();
    }
}
