/*
 * Shows a cooldown message and countdown while the cog hunt is on cooldown. m_isActive remembers
 * the last applied state, so the two UI objects are toggled only when the state changes. The
 * countdown text is rewritten every frame while cooling down.
 */
using System;
using TMPro;
using UnityEngine;

public class HudCogHuntCooldown : MonoBehaviour
{
    [SerializeField, NotNull] private GameObject m_cooldownMessage;
    [SerializeField, NotNull] private GameObject m_cooldownField;
    [SerializeField, NotNull] private TMP_Text m_cooldownTimer;
    [SerializeField, NotNull] string m_timeFormat = "{0}:{1:00}";

    bool m_isActive;


    void Update()
    {
        CogHunt cogHunt = CogHunt.Instance;

        if (cogHunt != null && cogHunt.IsOnCooldown)
        {
            if (!m_isActive)
            {
                m_isActive = true;
                ActivateUI(true);
            }

            // Time left is the remaining hunt time plus the full cooldown. For example, Duration
            // 300, ElapsedTime 320 and CooldownDuration 60 give 40 seconds, shown as 0:40.
            TimeSpan timeSpan = TimeSpan.FromSeconds(cogHunt.Duration - cogHunt.ElapsedTime + cogHunt.CooldownDuration);
            m_cooldownTimer.SetTextFormat(m_timeFormat, timeSpan.Minutes, timeSpan.Seconds % 60);

        }
        else
        {
            if (m_isActive)
            {
                m_isActive = false;
                ActivateUI(false);
            }
        }
    }

    private void ActivateUI(bool isActive)
    {
        m_cooldownField.SetActive(isActive);
        m_cooldownMessage.SetActive(isActive);
    }
}
