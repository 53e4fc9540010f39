/*
 * Lets the local player call a boarding drone by holding H. Pressing H finds a module and call
 * site and opens a progress window, holding fills it over m_duration seconds, and completion sends
 * the drone to that site. It also reports once when the called drone has timed out.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class CallBoardingDroneBehaviour : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Template when calling boarding drone")]
    private ProgressWindowUi m_progressTemplateCalling;

    [SerializeField]
    private float m_duration = 2.5f;

    [NotNull]
    [SerializeField]
    private InputComponent m_input;

    private ProgressWindowHelper m_progressCall;
    private ModuleBoardingDrone m_module;
    private BoardingDroneLocation m_site;

    private void OnDestroy()
    {
        m_progressCall.Destroy();
    }

    private void OnDisable()
    {
        m_progressCall.Hide();
    }

    private void Update()
    {
        if (m_input.HasInput)
        {
            if (Keyboard.current.hKey.wasPressedThisFrame)
            {
                // Star progress for indication
                m_progressCall.Hide();

                if (TryFindModule(out m_module) && m_module.TryGetCallSite(gameObject, out m_site))
                {
                    // A tiny starting progress marks the call as under way, so the following
                    // frames go to ContinueProgress.
                    m_progressCall.Show(m_progressTemplateCalling, 0.001f);
                }
            }
            else if (m_progressCall.Progress > 0f)
            {
                ContinueProgress(m_progressCall.Instance);
            }
        }

        // Clearing m_module makes the left notice appear only once per call.
        if (m_progressCall.Progress == 0f && m_module != null && m_module.Drone.HasTimeouted)
        {
            HudNotifications.Add("BoardingDroneHasLeft");
            m_module = null;
        }
    }

    private void ContinueProgress(ProgressWindowUi progress)
    {
        if (Keyboard.current.hKey.isPressed)
        {
            // With a duration of 2.5 seconds at 60 fps, each frame adds about 0.0067, so filling
            // takes about 150 frames.
            progress.Progress += Time.deltaTime / m_duration;

            if (progress.Progress >= 1f)
            {
                progress.Hide();
                progress.Progress = 0f;

                // Done
                CallDrone();
            }
        }
        else
        {
            progress.Hide();
            progress.Progress = 0f;
        }
    }

    private void CallDrone()
    {
        if (m_module != null)
        {
            m_module.SendDrone(m_site);
            HudNotifications.Add("BoardingDroneComing");
        }
    }
}
