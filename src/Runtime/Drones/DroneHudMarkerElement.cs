/*
 * Drives a helper drone's HUD marker. OnInitialize finds the drone above the source's owner and
 * sets its icon. Update then refreshes a travel progress readout and a distance readout every
 * frame. The progress group is shown only while the drone is not working. Each text is rewritten
 * only when its whole-second or whole-meter value changes, compared against a cached value. The
 * ILocalizable hook passes both format strings through the localization handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DroneHudMarkerElement : HudMarkerElement, ILocalizable
{
    [NotNull]
    [SerializeField]
    private Image m_icon;
    [SerializeField]
    private GameObject m_progressWithTime;
    [SerializeField]
    private Image m_timeProgress;
    [SerializeField]
    [Tooltip("Object active when progress is zero")]
    private GameObject m_progressZero;
    [SerializeField]
    private TextMeshProUGUI m_timeText;
    [SerializeField]
    private bool m_invertProgress;
    [SerializeField]
    private TextMeshProUGUI m_distanceText;

    [SerializeField]
    [LocalizedStringFormat("hud.helperdrone.timeformat", "Format for time in helper drone HUD marker")]
    private LocalizedString m_timeFormat = "{0:0} s";
    [SerializeField]
    [LocalizedStringFormat("hud.helperdrone.distanceformat", "Format for distance in helper drone HUD marker")]
    private LocalizedString m_distanceFormat = "{0:0.} m";

    private HelperDrone m_drone;
    /// <summary>
    /// Both caches start at -1, which the clamped seconds and the rounded distance can never equal,
    /// so the first qualifying frame always writes the text.
    /// </summary>
    private int m_lastDistance = -1;
    private int m_lastSeconds = -1;

    private void Awake()
    {
        this.Localize();
    }

    private void Update()
    {
        // Relies on OnInitialize having already set m_drone.
        bool showProgress = m_drone.CurrentState != HelperDroneState.Working;

        if (m_progressWithTime != null)
        {
            m_progressWithTime.SetActive(showProgress);
        }

        if (showProgress)
        {
            float maxProgress = 1f;
            float progress = 0f;

            // Heading to the surface counts as complete: the fill is full and the time left is 0.
            if (m_drone.CurrentState == HelperDroneState.GoingSurface)
            {
                progress = 1f;
            }
            else if (m_drone.HasDestination)
            {
                // Without a destination, progress stays 0 and maxProgress stays 1, so the time
                // text reads 1 s (1 × (1 − 0) = 1, ceiling 1).
                progress = m_drone.GetTravelProgress(out maxProgress, false);
            }

            if (m_timeText != null && m_timeText.isActiveAndEnabled)
            {
                // maxProgress scales the remaining fraction into seconds, rounded up. With
                // maxProgress 12 and progress 0.76, 12 × 0.24 = 2.88, which shows as 3 s.
                float timeLeftUnscaled = maxProgress * (1f - progress);
                int seconds = Math.Max(0, Mathf.CeilToInt(timeLeftUnscaled));

                if (m_lastSeconds != seconds)
                {
                    m_lastSeconds = seconds;
                    m_timeText.SetTextFormat(m_timeFormat, seconds);
                }
            }

            if (m_progressZero != null)
            {
                m_progressZero.SetActive(progress == 0f);
            }

            if (m_timeProgress != null && m_timeProgress.isActiveAndEnabled)
            {
                // With m_invertProgress set, the fill shows the remaining fraction, so progress
                // 0.25 fills 0.75.
                m_timeProgress.fillAmount = m_invertProgress ? 1f - progress : progress;
            }
        }

        if (m_distanceText != null
            && m_distanceText.isActiveAndEnabled
            && Source != null
            && Viewer != null)
        {
            // IsVisible is called only for its position output; its result and priority are
            // ignored, and the distance is measured from that position to the viewer.
            Source.IsVisible(Viewer.transform.position, out Vector3 position, out float _);
            int distance = Mathf.RoundToInt(Vector3.Distance(position, Viewer.transform.position));

            if (m_lastDistance != distance)
            {
                m_lastDistance = distance;
                m_distanceText.SetTextFormat(m_distanceFormat, distance);
            }
        }
    }

    protected override void OnInitialize()
    {
        m_drone = Source.Owner.GetComponentInParent<HelperDrone>();
        m_icon.sprite = m_drone.HudIcon;
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_timeFormat);
        handler.Process(ref m_distanceFormat);
    }
}
