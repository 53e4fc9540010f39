/*
 * Shared finished callbacks: Open is built from Opened then Closed, Close from Closed then Opened,
 * and Finished re-exposes the one from PlayableExtensions.
 */
using UnityEngine.Playables;

public static class PlayableBehaviours
{
    public static PlayableFinishedCallback Open = new PlayableFinishedCallback(Notifications.Opened, Notifications.Closed);
    public static PlayableFinishedCallback Close = new PlayableFinishedCallback(Notifications.Closed, Notifications.Opened);
    public static PlayableFinishedCallback Finished = PlayableExtensions.FinishedCallback;
}
