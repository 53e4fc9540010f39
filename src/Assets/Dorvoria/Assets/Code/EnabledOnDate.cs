/*
 * Activates or deactivates the game object from the current date, once, in Awake. IsActive fills
 * each zero field from the checked date, builds an inclusive start-to-end range, and treats a
 * start later than the end as a range that wraps over the year change.
 */
using System;
using UnityEngine;

public class EnabledOnDate : MonoBehaviour
{
    [SerializeField, Range(0, 31), Tooltip("Starting day of the month, zero for every day of the month")]
    int m_startDay = 1;

    [SerializeField, Range(0, 12), Tooltip("Starting month, zero for every month")]
    int m_startMonth = 1;

    [SerializeField, Tooltip("Starting year, zero for every year")]
    int m_startYear;


    [SerializeField, Range(0, 31), Tooltip("Ending day of the month, zero for every day of the month")]
    int m_endDay = 1;

    [SerializeField, Range(0, 12), Tooltip("Ending month, zero for every month")]
    int m_endMonth = 1;

    [SerializeField, Tooltip("Ending year, zero for every year")]
    int m_endYear;

    public bool IsEnabled => IsEnabledOn(DateTime.Now);

    private void Awake()
    {
        // The date is checked only here, so an object left running past the range's boundary keeps
        // its state.
        gameObject.SetActive(IsEnabled);
    }

    [Button(ButtonFlags.InPlayOrEditMode)]
    void LogActiveDates()
    {
        var currentDate = DateTime.Now;
        var log = "Active dates YYYY-MM-DD:\r\n";
        // Scans about two years ahead from today, one day at a time, listing each matching date.
        for (int dayOffset = 0; dayOffset < 366 * 2; dayOffset++)
        {
            var date = currentDate.AddDays(dayOffset);
            if (IsEnabledOn(date))
            {
                log += $"{date.Year}-{date.Month}-{date.Day} \r\n";
            }
        }
        Debug.Log(log);
    }

    public bool IsEnabledOn(DateTime dateTime)
    {
        return IsActive(dateTime, m_startDay, m_startMonth, m_startYear, m_endDay, m_endMonth, m_endYear);
    }

    public static bool IsActive(DateTime dateTime, int startDay, int startMonth, int startYear, int endDay, int endMonth, int endYear)
    {
        if (startDay == 0)
        {
            // The day is resolved before month and year, so zero month or year are substituted
            // inline; the day is clamped to that month's length, e.g. today the 31st with start
            // month 4 gives 30.
            startDay = Math.Min(dateTime.Day, DateTime.DaysInMonth(startYear == 0 ? dateTime.Year : startYear, startMonth == 0 ? dateTime.Month : startMonth));
        }
        if (startMonth == 0)
        {
            startMonth = dateTime.Month;
        }
        if (startYear == 0)
        {
            startYear = dateTime.Year;
        }

        if (endDay == 0)
        {
            endDay = Math.Min(dateTime.Day, DateTime.DaysInMonth(endYear == 0 ? dateTime.Year : endYear, endMonth == 0 ? dateTime.Month : endMonth));
        }
        if (endMonth == 0)
        {
            endMonth = dateTime.Month;
        }
        if (endYear == 0)
        {
            endYear = dateTime.Year;
        }

        var start = new DateTime(startYear, startMonth, startDay);
        // End runs to the last millisecond of its day, so the whole end day counts.
        var end = new DateTime(endYear, endMonth, endDay, 23, 59, 59, 999);

        // With zero years, start month 12 and end month 1 make start later than end, so the else
        // branch accepts December or January.
        if (start <= end)
        {
            return dateTime >= start && dateTime <= end;
        }
        else
        {
            // Over year change
            return dateTime >= start || dateTime <= end;
        }
    }
}
