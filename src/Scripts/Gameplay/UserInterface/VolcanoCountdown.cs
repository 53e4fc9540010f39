/*
 * Shows the time until the island reaches a chosen state as minutes and seconds. It shows the
 * m_infinity text instead when no island exists or the cycle lacks that state. The text is
 * rewritten only when the whole-second value changes.
 */
using TMPro;
using UnityEngine;

public class VolcanoCountdown : MonoBehaviour
{
    [NotNull, SerializeField]
    private IslandState m_eruptionState;

    [NotNull, SerializeField]
    private string m_timeFormat = "{0}:{1:00}";

    [NotNull, SerializeField]
    private string m_infinity = "∞";

    [NotNull, SerializeField]
    private TMP_Text m_text;

    /// <summary>
    /// The computed value is always -1 or at least 0, so -2 never matches and the first Update
    /// always writes the text.
    /// </summary>
    private int m_lastTime = -2;

    private void Update()
    {
        var time = GetEruptionTime(m_eruptionState);
        // Infinity maps to -1 as a marker, and negative finite times clamp to 0.
        var seconds = float.IsPositiveInfinity(time) ? -1 : Mathf.FloorToInt(Mathf.Max(0f, time));

        if(m_lastTime != seconds)
        {
            m_lastTime = seconds;

            if(seconds < 0)
            {
                m_text.SetTextValue(m_infinity);
            }
            else
            {
                // For example, 125 seconds gives 2 and 5, which the default format shows as 2:05.
                m_text.SetTextFormat(m_timeFormat, seconds / 60, seconds % 60, new SimpleNumberFormat(0, 0, '0', string.Empty));
            }
        }
    }

    private static float GetEruptionTime(IslandState eruptionState)
    {
        var island = Island.Current;

        if(island != null)
        {
            var eruptionTime = 0f;

            // Sums the states listed before the target in cycle order, using the remaining time
            // for the current state and the full length for the others. For example, a current
            // state with 30 left followed by a 60-second state gives 90, and 0 if the target comes
            // first.
            foreach(var state in island.StateCycle)
            {
                if(state == eruptionState)
                    return eruptionTime;
                else if(state == island.State)
                    eruptionTime += island.StateRemainingTime;
                else
                    eruptionTime += state.LengthSeconds;
            }
        }

        // Reached when there is no island or the target state is not in the cycle.
        return Mathf.Infinity;
    }
}
