/*
 * Keeps a rolling record of frame start times, built by summing unscaled delta times on each
 * BeginUpdate callback and trimmed to about the last three seconds. GetAverage returns the mean
 * frame time over a requested period by dividing elapsed time by the number of intervals.
 * GetSortedDelta picks one frame interval at a normalized rank from the sorted intervals inside
 * the period. All state is static and shared by these methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Fps
{
    const float m_period = 3; // measured in seconds

    static double m_currentTime;
    static Queue<double> m_startTimes = new(512);
    static List<double> m_sortList = new(512);

    [RuntimeInitializeOnLoadMethod]
    private static void Init() => ApplicationCallbacks.BeginUpdate += Update;

    private static void Update()
    {
        m_currentTime += Time.unscaledDeltaTime;
        m_startTimes.Enqueue(m_currentTime);

        // Drops starts older than the period; at time 10.0, a start at 6.9 is removed and a start
        // at 7.0 stays.
        while (m_startTimes.Count > 0 && m_startTimes.Peek() + m_period < m_currentTime)
        {
            m_startTimes.Dequeue();
        }
    }

    /// <summary>Gets an average absolute time per frame between each start of the loop with provided period in seconds</summary>
    public static double GetAverage(float measurePeriod)
    {
        if (m_startTimes.Count <= 1)
        {
            return 0;
        }
        // Periods at or beyond the stored window are capped to it, so the span from the oldest
        // stored start is used.
        if (measurePeriod >= m_period)
        {
            var delta = m_currentTime - m_startTimes.Peek();
            if (delta < 0)
            {
                return 0;
            }
            // For example, 91 starts spread over 1.5 seconds give 90 intervals, so 1.5 / 90 ≈
            // 0.0167 seconds per frame.
            return delta / (m_startTimes.Count - 1);
        }
        else
        {
            // Otherwise filter elements
            var periodStart = m_currentTime - measurePeriod;
            // Moves periodStart to the first stored start inside the period and returns how many
            // starts lie before it; if none qualifies, the index equals Count and the check below
            // returns 0.
            int index = GetIndex(ref periodStart);
            if (m_startTimes.Count - index - 1 <= 0)
            {
                return 0;
            }
            var delta = m_currentTime - periodStart;
            if (delta < 0)
            {
                return 0;
            }
            return delta / (m_startTimes.Count - index - 1);
        }
    }

    private static int GetIndex(ref double periodStart)
    {
        int index = 0;
        foreach (var start in m_startTimes)
        {
            if (start >= periodStart)
            {
                periodStart = start;
                break;
            }
            index++;
        }
        return index;
    }

    public static double GetSortedDelta(float normalizedIndex, float measurePeriod)
    {
        if (m_startTimes.Count <= 1)
        {
            return 0;
        }

        m_sortList.Clear();
        var periodStart = m_currentTime - measurePeriod;
        foreach (var time in m_startTimes)
        {
            if (time >= periodStart)
            {
                m_sortList.Add(time);
            }
        }
        if (m_sortList.Count <= 1)
        {
            return 0;
        }

        for (int i = 1; i < m_sortList.Count; i++)
        {
            // Turns times into intervals in place; after the loop the last entry still holds a
            // time rather than an interval, so it is popped.
            m_sortList[i - 1] = m_sortList[i] - m_sortList[i - 1];
        }
        m_sortList.Pop();
        m_sortList.Sort();

        // normalizedIndex 0 picks the largest interval and 1 the smallest; with 5 intervals and
        // 0.5 the index is 2, the median, and a fractional index averages its two neighbours.
        var index = (m_sortList.Count - 1) * (1 - normalizedIndex);
        int beforeInt = Mathf.FloorToInt(index);
        int afterInt = Mathf.CeilToInt(index);

        return (m_sortList[beforeInt] + m_sortList[afterInt]) * 0.5;
    }
}
