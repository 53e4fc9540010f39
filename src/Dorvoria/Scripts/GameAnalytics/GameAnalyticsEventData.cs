using System;

/// <summary>One event of the game's own analytics (<see cref="GameAnalyticsSender"/>), written as JSON under these field names.</summary>
[Serializable]
public struct GameAnalyticsEventData
{
    public string event_id;
    public string user_id;
    public string build;
    public string platform;
    public string time;
    public string severity;
    public string message;
    public float value;
    public string custom_fields;
}
