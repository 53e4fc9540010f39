using UnityEngine;

/// <summary>Message or notice shown on the HUD: icon, title and text, sound, and how long it stays at least.</summary>
public struct HudMessageData
{
    public Sprite Sprite;
    public LocalizedString Title;
    public LocalizedString Text;
    public AudioClip Audio;
    public float MinDuration;
}
