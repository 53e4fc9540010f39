/*
 * Keeps a global list of active HUD notifications, each built from a notification asset or id,
 * formatted with its arguments and timed against Time.time. Each entry has two deadlines: after
 * HiddenTime it stays in the list in a cooldown phase with category -1, and after ExitTime it is
 * removed. CleanUp applies these deadlines at most once per frame and runs before every read and
 * every add, so callers see current state without a separate update call.
 */
using System;
using UnityEngine;

public static class HudNotifications
{
    public struct Data
    {
        public HudNotification.DisplayCategory Category;
        public string Id;
        public string Message;
        public float HiddenTime;
        public float ExitTime;
    }

    /// <summary>
    /// Frame number of the last CleanUp pass, used to limit the expiry checks to one per frame.
    /// </summary>
    private static int m_lastUpdate = 0;
    private static int m_count = 0;
    /// <summary>
    /// Passed by ref to ArrayHelper.Add, which may replace it; only the first m_count slots hold
    /// entries.
    /// </summary>
    private static Data[] m_notifications = new Data[8];

    public static ReadOnlySpan<Data> Notifications
    {
        get
        {
            CleanUp();
            // The span views the backing array rather than a copy, so a later Add, Remove or
            // CleanUp can change what it shows.
            return new(m_notifications, 0, m_count);
        }
    }

    public static bool Contains(HudNotification notification)
    {
        return Contains(notification.name);
    }

    public static bool Contains(string notificationId)
    {
        CleanUp();
        // Notifications calls CleanUp again, but the frame check makes that second call do
        // nothing.
        foreach (var n in Notifications)
        {
            if (n.Id == notificationId)
            {
                return true;
            }
        }
        return false;
    }

    public static void Add(string notificationId)
    {
        Add(notificationId, EmptyArray<object>.Value);
    }

    public static void Add(string notificationId, params object[] args)
    {
        if (RuntimeAssetCache<GameResources>.Instance.HudNotifications.TryGetValue(notificationId, out var notification))
        {
            Add(notification, args);
            return;
        }
        // An unknown id still shows a five-second placeholder message with no clip, so the gap is
        // visible in game as well as in the log.
        AddInternal(notificationId, "Missing notification: " + notificationId, EmptyArray<object>.Value, 5f, null);
        Debug.LogError("Notification with id '" + notificationId + "' not found");
    }

    public static void Add(HudNotification notification)
    {
        Add(notification, EmptyArray<object>.Value);
    }

    public static void Add(HudNotification notification, params object[] args)
    {
        AddInternal(notification.name, notification.Text.Text, args, notification.Duration, notification.Clip, notification.ClipVolume, notification.Category, notification.Cooldown);
    }

    public static void Remove(HudNotification notification)
    {
        Remove(notification.name);
    }

    public static void Remove(string notificationId)
    {
        // Iterates from the end so that a removal at index i leaves the indices still to visit
        // unchanged; every entry with a matching id is removed, not just the first.
        for (int i = m_count - 1; i >= 0; i--)
        {
            if (m_notifications[i].Id == notificationId)
            {
                ArrayHelper.RemoveAt(m_notifications, ref m_count, i);
            }
        }
    }

    public static void AddTestingNotification(HudNotification.DisplayCategory category = HudNotification.DisplayCategory.Normal)
    {
        // The quadruple braces come out of string.Format as double braces, so the text keeps a
        // literal {{Input:Help}} token while {0} becomes 5.
        AddInternal("test", "This is test {0}s notification, press {{{{Input:Help}}}}", new object[] { 5 }, 5, null, 1, category);
    }

    private static void AddInternal(string id, string text, object[] args, float duration, AudioClip clip, float volume = 1f, HudNotification.DisplayCategory category = HudNotification.DisplayCategory.Normal, float cooldown = 0f)
    {
        CleanUp();
        // Formatting is skipped without args, so asset text containing literal braces is not
        // parsed as format items.
        if (args.Length > 0)
        {
            text = string.Format(text, args);
        }
        Data data = new Data
        {
            Category = category,
            Id = id,
            Message = text,
            HiddenTime = Time.time + duration,
        };

        // Example: an entry added at Time.time 10 with duration 5 and cooldown 2 hides at 15 and
        // leaves the list at 17.
        data.ExitTime = data.HiddenTime + cooldown;
        ArrayHelper.Add(ref m_notifications, ref m_count, data);
        UiAudioManager.Play(clip, volume);
    }

    private static void CleanUp()
    {
        if (m_lastUpdate != Time.frameCount)
        {
            float time = Time.time;
            for (int i = m_count - 1; i >= 0; i--)
            {
                ref Data notification = ref m_notifications[i];
                // An entry past ExitTime is dropped, and one that is only past HiddenTime enters
                // its cooldown phase.
                if (time > notification.ExitTime)
                {
                    ArrayHelper.RemoveAt(m_notifications, ref m_count, i);
                }
                else if (time > notification.HiddenTime)
                {
                    // Moving HiddenTime to ExitTime stops this branch from firing again, and
                    // category -1 lies outside the named values and marks the cooldown phase; the
                    // id still matches in Contains until ExitTime.
                    notification.HiddenTime = notification.ExitTime;
                    notification.Category = (HudNotification.DisplayCategory)(-1);
                }
            }

            m_lastUpdate = Time.frameCount;
        }
    }
}
