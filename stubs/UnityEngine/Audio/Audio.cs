// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener) and UnityEngine.Audio: sources hold their clip and
// settings and are "playing" from Play until Stop; mixer playables sit in their graph. Nothing is heard.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }

    public sealed class AudioSource : Behaviour
    {
        [System.NonSerialized] bool m_Playing;

        public AudioClip clip { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public bool bypassReverbZones { get; set; }
        public float maxDistance { get; set; } = 500f;
        [field: System.NonSerialized] public float time { get; set; }
        [field: System.NonSerialized] public int timeSamples { get; set; }
        public bool isPlaying => m_Playing;

        public void Play() => m_Playing = true;
        /// <summary>
        /// The delay is ignored in this stub: the source counts as playing at once, where Unity
        /// starts it after the delay.
        /// </summary>
        public void PlayDelayed(float delay) => m_Playing = true;
        /// <summary>
        /// Does nothing in this stub, where Unity plays the clip once without replacing clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public void Pause() => m_Playing = false;

        public void Stop()
        {
            m_Playing = false;
            time = 0f;
            timeSamples = 0;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    // A mixer holds its exposed parameters (nothing is mixed).
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();
        /// <summary>
        /// Always returns true in this stub, unlike Unity, which returns false for a name that is
        /// not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Parameters[name] = value; return true; }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        /// <summary>
        /// Does nothing in this stub, where Unity moves the mixer to this snapshot over timeToReach
        /// seconds.
        /// </summary>
        public void TransitionTo(float timeToReach) { }
    }

    public struct AudioMixerPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        AudioMixerPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static AudioMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeInputVolumes) =>
            new AudioMixerPlayable(new PlayableHandle(new PlayableNode(graph.m_Data, inputCount)));

        public PlayableHandle GetHandle() => m_Handle;
        public static implicit operator Playable(AudioMixerPlayable playable) => new Playable(playable.m_Handle);
    }

    public struct AudioClipPlayable : IPlayable
    {
        readonly PlayableHandle m_Handle;
        AudioClipPlayable(PlayableHandle handle) { m_Handle = handle; }

        public static AudioClipPlayable Create(PlayableGraph graph, AudioClip clip, bool looping)
        {
            var node = new PlayableNode(graph.m_Data, 0) { Behaviour = clip, Duration = looping || clip == null ? double.MaxValue : clip.length };
            return new AudioClipPlayable(new PlayableHandle(node));
        }

        public PlayableHandle GetHandle() => m_Handle;
    }

    public struct AudioPlayableOutput : IPlayableOutput
    {
        readonly PlayableOutputHandle m_Handle;
        AudioPlayableOutput(PlayableOutputHandle handle) { m_Handle = handle; }

        public static AudioPlayableOutput Create(PlayableGraph graph, string name, AudioSource target) =>
            new AudioPlayableOutput(new PlayableOutputHandle(PlayableOutput.Create(graph, name, target)));

        public PlayableOutputHandle GetHandle() => m_Handle;
        public static implicit operator PlayableOutput(AudioPlayableOutput output) => new PlayableOutput(output.m_Handle);
    }
}
