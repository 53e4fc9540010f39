/// <summary>
/// Null-guarded wrappers that let a possibly missing HudNotification be played, or played only if
/// not already playing, without a prior null check.
/// </summary>
public static class HudNotificationExtensions
{
    public static void PlayNullable(this HudNotification notification)
    {
        if (notification != null)
        {
            notification.Play();
        }
    }

    public static void PlayIfNotPlayingNullable(this HudNotification notification)
    {
        if (notification != null)
        {
            notification.PlayIfNotPlaying();
        }
    }
}
