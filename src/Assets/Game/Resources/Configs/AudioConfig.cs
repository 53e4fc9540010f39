/*
 * Holds the audio mixer groups that music, UI and notification sounds are routed to.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioConfig : ScriptableObject
{
    public AudioMixerGroup MusicGroup;
    public AudioMixerGroup UiGroup;
    public AudioMixerGroup NotificationGroup;
}
