/*
 * Drives the cog-hunt HUD every frame. While a hunt is active it writes the remaining time into
 * the timer text and picks which of three message objects to show. It then shows or hides the
 * whole HUD parent to match the hunt state. A forced hunt hides the timer and head icon and shows
 * the forced message. Otherwise the message depends on whether any mission marks the drillship as
 * its main objective.
 */
using System;
using TMPro;
using UnityEngine;

public class HudCogHunt : MonoBehaviour
{
    [SerializeField, NotNull] private TMP_Text m_timer;
    [SerializeField, NotNull] private GameObject m_huntHudParent;
    [SerializeField, NotNull] private GameObject m_cogHeadIcon;
    [SerializeField, NotNull] private string m_timeFormat = "{0}:{1:00}";
    [SerializeField, NotNull] private GameObject m_forcedHuntMessage;
    [SerializeField, NotNull] private GameObject m_huntOnMessageStructures;
    [SerializeField, NotNull] private GameObject m_huntOnMessageDrillship;

    void Update()
    {
        if (CogHunt.IsActive)
        {
            CogHunt cogHunt = CogHunt.Instance;
            // Remaining time is the duration times the unfinished fraction. For example, Duration
            // 300 and Progress 0.25 give 225 seconds, shown as 3:45. With no instance the timer
            // reads zero.
            TimeSpan timeSpan = cogHunt != null ? TimeSpan.FromSeconds(cogHunt.Duration * (1f - cogHunt.Progress)) : TimeSpan.Zero;

            // Minutes is only the minutes component of the span, so 3700 seconds would display as
            // 1:40.
            m_timer.SetTextFormat(m_timeFormat, timeSpan.Minutes, timeSpan.Seconds % 60);
            UpdateHud();
        }

        // This runs outside the active branch, so the parent is hidden on the first frame after
        // the hunt ends. The timer keeps its last text while hidden.
        m_huntHudParent.SetActive(CogHunt.IsActive);
    }

    void UpdateHud()
    {
        CogHuntForcedActivation activator = CogHuntForcedActivation.Instance;
        bool isForced = activator != null && activator.IsForced;

        m_timer.gameObject.SetActive(!isForced);
        m_cogHeadIcon.SetActive(!isForced);

        if(isForced)
        {
            SwapText(m_forcedHuntMessage);
        }
        else
        {
            if (DrillshipMainObjective())
            {
                SwapText(m_huntOnMessageDrillship);
            }
            else
            {
                SwapText(m_huntOnMessageStructures);
            }
        }
    }

    bool DrillshipMainObjective()
    {
        // One mission with the flag is enough. With no missions at all, the structures message is
        // chosen.
        foreach (CogHuntMission mission in CogHuntMission.Instances)
        {
            if(mission.DrillshipIsMainObjective)
            {
                return true;
            }
        }

        return false;
    }

    void SwapText(GameObject activeText)
    {
        // Each of the three objects is compared against the chosen one, so only that object ends
        // up visible.
        m_forcedHuntMessage.SetActive(m_forcedHuntMessage == activeText);
        m_huntOnMessageDrillship.SetActive(m_huntOnMessageDrillship == activeText);
        m_huntOnMessageStructures.SetActive(m_huntOnMessageStructures == activeText);
    }
}
