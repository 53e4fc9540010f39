/*
 * Holds the clips for button, slider and window interface events, the mixer group they route
 * through, a base volume, and cooldowns limiting how soon one clip repeats.
 */
using UnityEngine;
using UnityEngine.Audio;

public class UiAudioDefinition : Definition
{
    public AudioClip ButtonEnter;
    public AudioClip ButtonDown;
    public AudioClip ButtonUp;
    public AudioClip SliderEnter;
    public AudioClip SliderDown;
    public AudioClip SliderUp;
    public AudioClip SliderValueChanged;
    public AudioClip WindowOpen;
    public AudioClip WindowClose;
    public AudioMixerGroup MixerGroup;
    public float BaseVolume = 1;

    [Tooltip("Absolute cooldown in seconds before playing same clip again. Combined with Relative Cooldown.")]
    public float Cooldown;

    /// <summary>
    /// The Range attribute keeps this value between 0 and 2 in the Inspector.
    /// </summary>
    [Range(0, 2)]
    [Tooltip("Relative cooldown (percentage of the clip length) before playing same clip again. Combined with Cooldown")]
    public float RelativeCooldown = 0.5f;  
}
