/*
 * Screen manager base that plays open and close sounds from UiAudioManager after the base open or
 * close handling has run. T is the concrete subclass itself.
 */
using UnityEngine;

public abstract class DorvoriaScreenManager<T> : UiScreenManager<T>
    where T : DorvoriaScreenManager<T>
{
    protected override void OnOpen(UiScreen screen)
    {
        base.OnOpen(screen);
        UiAudioManager.Play(UiAudioManager.Definition.WindowOpen);
    }

    protected override void OnClosed(UiScreen screen)
    {
        base.OnClosed(screen);
        UiAudioManager.Play(UiAudioManager.Definition.WindowClose);
    }
}
