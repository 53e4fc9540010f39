/*
 * Shared Notification instances that receivers compare ids against: four custom open and close
 * transition notifications, plus three built-in ones taken from PlayableExtensions.
 */
using UnityEngine.Playables;

public static class Notifications
{
    public static Notification Opened = new Notification("Opened");
    public static Notification Opening = new Notification("Opening");
    public static Notification Closing = new Notification("Closing");
    public static Notification Closed = new Notification("Closed");

    // Built-in notifications
    public static Notification Started  = PlayableExtensions.NotificationStarted;
    public static Notification Paused   = PlayableExtensions.NotificationPaused;
    public static Notification Finished = PlayableExtensions.NotificationFinished;
}
