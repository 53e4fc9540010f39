/*
 * Forwards notices to whatever listens on Added, such as HudNoticesUi; nothing is stored, so a
 * notice raised with no subscriber is dropped.
 */
using System;
using UnityEngine;

public static class HudNotices
{
    public static event Action<HudMessageData> Added;

    public static void Add(HudMessageData notice)
    {
        Added?.Invoke(notice);
    }

    public static void Add(Sprite sprite, string title, string text, AudioClip audio, float duration = 5)
    {
        HudMessageData notice = new HudMessageData
        {
            Sprite = sprite,
            Title = title,
            Text = text,
            Audio = audio,
            MinDuration = duration
        };
        Add(notice);
    }
}
