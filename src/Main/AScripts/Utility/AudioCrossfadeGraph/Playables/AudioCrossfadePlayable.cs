/*
 * Playable behaviour that sits above an audio mixer and sets its input weights. Crossfade records
 * a target input and a fade duration, while Switch sets the weights at once. PrepareFrame then
 * moves the target toward full weight and every other input toward zero, along square and
 * square-root curves. Index -1 means no target, so a fade ends in silence and the behaviour stops
 * the whole graph once nothing is fading.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;

public class AudioCrossfadePlayable : PlayableBehaviour
{
    private Playable    m_mixer;
    private int         m_inputCount;
    private int         m_fadeInIndex;
    private float       m_fadeDuration;
    
    public int          CurrentIndex => m_fadeInIndex;
    public float        FadeDuration => m_fadeDuration;

    public static ScriptPlayable<AudioCrossfadePlayable> Create(PlayableGraph graph, AudioMixerPlayable inputMixer)
    {
        ScriptPlayable<AudioCrossfadePlayable> playable = ScriptPlayable<AudioCrossfadePlayable>.Create(graph, 1);
        playable.ConnectInput(0, inputMixer, 0, 1);
        // Time set on this playable is passed down to the mixer and its clips.
        playable.SetPropagateSetTime(true);

        var crossfadingPlayable = playable.GetBehaviour();
        crossfadingPlayable.m_mixer = inputMixer;
        crossfadingPlayable.m_inputCount = inputMixer.GetInputCount();

        return playable;
    }

    public void Crossfade(int inputIndex, float fadeDuration, bool randomStartTime)
    {
        if (fadeDuration == 0)
        {
            Switch(inputIndex, randomStartTime);
            return;
        }

        // A clip at zero weight is silent, so it restarts from zero or from a random point before
        // fading in; a clip that is still partly audible keeps its position.
        if (inputIndex >= 0 && m_mixer.GetInputWeight(inputIndex) == 0)
            ResetClipPosition(inputIndex, randomStartTime);

        m_fadeInIndex = inputIndex;
        m_fadeDuration = fadeDuration;
    }

    public void Switch(int inputIndex, bool randomStartTime)
    {
        m_fadeInIndex = inputIndex < 0 ? -1 : inputIndex;
        m_fadeDuration = 0;

        for (int i = 0; i < m_inputCount; i++)
        {
            m_mixer.SetInputWeight(i, i == inputIndex ? 1 : 0);
        }

        if (inputIndex >= 0)
            ResetClipPosition(inputIndex, randomStartTime);
    }

    public override void PrepareFrame(Playable playable, FrameData info)
    {
        if (m_fadeDuration > 0)
        {
            bool isFading = false;
            // t is the fraction of the whole fade covered this frame; for example, 0.02 s of a 0.5
            // s fade gives 0.04.
            float t = info.deltaTime / m_fadeDuration;
            for (int i = 0; i < m_inputCount; i++)
            {
                float weight = (float)m_mixer.GetInputWeight(i);
                if (m_fadeInIndex == i)
                {
                    if (weight < 1)
                    {
                        // The square of the rising weight grows by t: 0.6 squared is 0.36, plus
                        // 0.04 gives 0.40, and its square root is about 0.632.
                        weight *= weight;
                        weight = Mathf.Min(weight + t, 1);
                        weight = Mathf.Sqrt(weight);
                        m_mixer.SetInputWeight(i, weight);
                        isFading = true;
                    }
                }
                else if (weight > 0)
                {
                    // The mirror step: the square root of the falling weight drops by t, so 0.36
                    // gives 0.6, then 0.56, and squaring gives 0.3136.
                    weight = Mathf.Sqrt(weight);
                    weight = Mathf.Max(weight - t, 0);
                    weight *= weight;
                    m_mixer.SetInputWeight(i, weight);
                    isFading = true;
                }
            }

            if (!isFading)
            {
                m_fadeDuration = 0;
            }
        }

        // Switch(-1) also reaches this branch, because it sets the duration to zero, so a switch
        // to silence stops the graph on the next frame.
        if (m_fadeDuration == 0 && m_fadeInIndex == -1)
        {
            playable.GetGraph().Stop();
        }
    }

    private void ResetClipPosition(int clipIndex, bool randomStartTime)
    {
        // Reset clip start time
        double time = 0;
        if (randomStartTime)
        {
            time = Random.value * m_mixer.GetInput(clipIndex).GetDuration();
        }

        m_mixer.GetInput(clipIndex).SetTime(time);
    }
}
