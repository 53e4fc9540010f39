/*
 * Asset describing one player statistic: its localized name, default value and how a value is
 * displayed. Format chooses text by the value kind: two decimals for Float, no decimals for Int,
 * and hours, minutes and seconds for Time, falling back to two decimals for any other kind.
 * Localize passes the name through the localization processor.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Player stat")]
public class PlayerStatDefinition : Definition
{
    public enum ValueType
    {
        Float,
        Int,
        Time
    }

    [HelpBox("Scripts use asset name to get stats from code. Be careful when changing asset names.", 30, MessageType = HelpBoxMessageType.Warning)]
    public string Name => m_name.Text;

    [SerializeField]
    private float m_defaultValue;

    [SerializeField]
    [LocalizedStringFormat("playerStat.{0}", "Player statistic {0}")]
    private LocalizedString m_name = LocalizedString.Null;

    [SerializeField]
    private ValueType m_valueType = ValueType.Int;

    public virtual string Format(float value)
    {
        switch (m_valueType)
        {
            case ValueType.Float:
                return value.ToString("F2");
            case ValueType.Int:
                // F0 rounds rather than truncates, so 2.7 shows as 3.
                return value.ToString("F0");
            case ValueType.Time:
                return FormatTime(value);
        }
        return value.ToString("F2");
    }

    /// <summary>
    /// Hours come from flooring total hours and are not wrapped at 24: 90061 seconds gives
    /// 25:01:01, and any fractional second is dropped.
    /// </summary>
    private static string FormatTime(float timeSeconds)
    {
        TimeSpan time = TimeSpan.FromSeconds(timeSeconds);
        return string.Format("{0:00}:{1:00}:{2:00}", (int)Math.Floor(time.TotalHours), time.Minutes, time.Seconds);
    }

    public ValueType ValueKind
    {
        get { return m_valueType; }
        set { m_valueType = value; }
    }

    public float DefaultValue
    {
        get { return m_defaultValue; }
        set { m_defaultValue = value; }
    }

    public LocalizedString NameLocalization
    {
        get { return m_name; }
        set { m_name = value; }
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_name);
    }
}
