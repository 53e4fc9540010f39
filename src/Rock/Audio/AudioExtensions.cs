using System;
using UnityEngine;

/// <summary> Audio source helpers: random pitch and clip, one shot of its clip, playback position and what is left. </summary>
public static class AudioExtensions
{
    public static void SetRandomPitch(this AudioSource source, float pitch, float variation) =>
        source.pitch = pitch + UnityEngine.Random.Range(-variation, variation);

    /// <summary> Picks a random clip other than the one played last (if there are more); no clips keep the source's clip. </summary>
    public static void SetRandomClip(this AudioSource source, AudioClip[] clips, ref int lastPlayedClip)
    {
        if (clips.Length == 0)
            return;
        bool skipLast = lastPlayedClip >= 0 && lastPlayedClip < clips.Length && clips.Length > 1;
        int index = UnityEngine.Random.Range(0, skipLast ? clips.Length - 1 : clips.Length);
        if (skipLast && index >= lastPlayedClip)
            index++;
        lastPlayedClip = index;
        source.clip = clips[index];
    }

    public static void PlayOneShot(this AudioSource source) => source.PlayOneShot(source.clip);

    public static float GetNormalizedTime(this AudioSource source)
    {
        var clip = source.clip;
        return clip != null && clip.samples > 0 ? (float)source.timeSamples / clip.samples : 0f;
    }

    /// <summary> Seconds until the clip ends at the source's pitch. </summary>
    public static double GetRemainingLength(this AudioSource source)
    {
        var clip = source.clip;
        return clip != null ? (double)(clip.samples - source.timeSamples) / clip.frequency / Math.Abs(source.pitch) : 0d;
    }

    public static int GetTimeSamples(this AudioClip clip, float normalizedTime) =>
        Mathf.Clamp((int)(normalizedTime * clip.samples), 0, Math.Max(clip.samples - 1, 0));
}
