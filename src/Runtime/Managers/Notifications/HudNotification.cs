/*
 * Notification definition asset carrying localized text, timing, sound and a display category; it
 * passes itself to HudNotifications to show, show once or stop. It is localized only when enabled
 * in the build, and that flag lives in RuntimeAssetDatabase under the asset id rather than in a
 * field.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Hud notification")]
public class HudNotification : Definition
{
    public enum DisplayCategory
    {
        /// <summary>
        /// Unity serializes enums by number, so changing these values changes what existing assets
        /// mean.
        /// </summary>
        Normal = 0,
        Critical = 1
    }

    [LocalizedStringFormat("hud.notification.{0}", "Hud notification {0}")]
    public LocalizedString Text = LocalizedString.Null;

    [Tooltip("How long is the notification active")]
    public float Duration = 5f;

    [Tooltip("How long is the notification hidden after it's no longer active (use together with PlayIfNotPlaying")]
    public float Cooldown;

    [Tooltip("Audio clip played with this HUD notification")]
    public AudioClip Clip;

    [Tooltip("Audio clip volume")]
    public float ClipVolume = 1f;

    public DisplayCategory Category;

    [HelpBox("Scripts use asset name to find it from code. Be careful when renaming this object.", MessageType = HelpBoxMessageType.Info)]
    protected override void Localize(LocalizationProcessor handler)
    {
        if (EnabledInBuild) handler.Process(ref Text);
    }

    [Toggle]
    public bool EnabledInBuild
    {
        get => RuntimeAssetDatabase.IsEnabledInBuild(AssetId);
        set => RuntimeAssetDatabase.EnableInBuild(AssetId, value);
    }

    public void Play()
    {
        HudNotifications.Add(this);
    }

    public void PlayIfNotPlaying()
    {
        // The add is skipped while this notification is already in HudNotifications.
        if (!HudNotifications.Contains(this) )
        {
            HudNotifications.Add(this);
        }
    }

    public void StopPlaying()
    {
        HudNotifications.Remove(this);
    }
}
