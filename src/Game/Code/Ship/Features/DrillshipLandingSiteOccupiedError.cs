/*
 * When the parent train reports a blocked landing site, this plays an optional error sound. It
 * also adds a HUD notification, but only when the local player is in the train's crew. Awake
 * caches the train before OnEnable subscribes, so a Train must exist among the parents. The crew
 * component is optional.
 */
using UnityEngine;

public class DrillshipLandingSiteOccupiedError : MonoBehaviour
{
    [SerializeField, Tooltip("Audio played when landing site is occupied")]
    private AudioSource m_errorAudio;

    private Train m_train;
    private TrainCrew m_crew;

    private void Awake()
    {
        m_train = GetComponentInParent<Train>();
        m_train.TryGetComponentSafe(out m_crew);
    }

    private void OnEnable()
    {
        m_train.LandingSiteBlocked += OnBlocked;
    }

    private void OnDisable()
    {
        m_train.LandingSiteBlocked -= OnBlocked;
    }

    private void OnBlocked()
    {
        if (m_errorAudio != null)
        {
            m_errorAudio.Play();
        }

        if (m_crew != null && m_crew.IsCrew(Player.Local))
        {
            HudNotifications.Add("LandingSiteOccupied");
        }
     }
}
