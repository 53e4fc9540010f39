/*
 * Plays the ending camera when a lava source is deactivated and LavaSource.CheckWinCondition
 * passes. It hides the overlay UI and the listed objects, shows the cutscene camera with its
 * fade-in, and enables the fade-out component after m_watchingTime. Disabling while the camera is
 * still on opens the two priority windows and restores what was hidden. The deactivation listener
 * lives only between OnEnable and OnDisable.
 */
using UnityEngine;

public class EndingCutsceneCamera : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("The camera for the cutscene")]
    private GameObject m_camera;
    [NotNull]
    [SerializeField]
    [Tooltip("The fading component that handles fading OUT")]
    private ImageFade m_cameraFadeOut;
    [NotNull]
    [SerializeField]
    [Tooltip("The fading component that handles fading IN")]
    private ImageFade m_cameraFadeIn;
    [NotNull]
    [SerializeField]
    [Tooltip("Objects disabled when camera is active")]
    private GameObject[] m_disabledObjects;
    [SerializeField]
    [Tooltip("Time before the fading out begins")]
    private float m_watchingTime;

    public void OnEnable()
    {
        LavaSource.Deactivated += OnLavaSourceDeactivated;
    }
    public void OnDisable()
    {
        // The windows open only if the cutscene was reached, so disabling outside the ending
        // changes nothing but the subscription.
        if (m_camera.activeSelf == true)
        {
            UiScreenManager<PriorityWindowManager>.Instance.Open("Zalrotec");
            UiScreenManager<PriorityWindowManager>.Instance.Open("Outro");
            ActivateCamera(false);
        }
        LavaSource.Deactivated -= OnLavaSourceDeactivated;
    }

    private void ActivateCamera(bool activate)
    {
        UiScreenManager<OverlayWindowManager>.Instance.gameObject.SetActive(!activate);
        foreach (var obj in m_disabledObjects)
        {
            obj.SetActive(!activate);
        }
        m_camera.SetActive(activate);
    }

    private void OnLavaSourceDeactivated(LavaSource obj)
    {
        if (LavaSource.CheckWinCondition())
        {
            ActivateCamera(true);
            m_cameraFadeIn.enabled = true;

            this.OnUpdate(m_watchingTime, s =>
            {
                s.FadeOut();
            }, false);
        }
    }

    private void FadeOut()
    {
        m_cameraFadeOut.enabled = true;
    }

}
