/*
 * Enables a periscope button while a periscope or cinematic camera state is available for the
 * train above the UI context. Update queries PeriscopeUtils every frame to set whether the button
 * can be clicked and which label shows. A click queries the state again, this time with pose and
 * seat, and activates the camera if that state is valid.
 */
using UnityEngine;
using UnityEngine.UI;

public class PeriscopeButtonUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Button m_button;
    [NotNull]
    [SerializeField]
    private GameObject m_periscopeText;
    [NotNull]
    [SerializeField]
    private GameObject m_cameraText;

    private UiContext m_context;
    private TrainCinematicCamera m_cinematicCamera;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
        m_button.onClick.AddListener(OnClick);
    }

    private void OnEnable()
    {
        m_cinematicCamera = m_context.Context != null ? m_context.Context.GetComponentInParent<TrainCinematicCamera>() : null;
    }

    private void OnDisable()
    {
        m_cinematicCamera = null;
    }

    private void Update()
    {
        var state = m_cinematicCamera != null ? PeriscopeUtils.GetState(m_cinematicCamera, out var _, out var _) : PeriscopeUtils.State.None;
        // Relies on the enum order: any value above None counts as available.
        m_button.interactable = state > PeriscopeUtils.State.None;

        // The camera label shows only in the CinematicCamera state; every other state shows the
        // periscope label.
        m_periscopeText.SetActive(state != PeriscopeUtils.State.CinematicCamera);
        m_cameraText.SetActive(state == PeriscopeUtils.State.CinematicCamera);
    }

    private void OnClick()
    {
        // Uses a fresh query instead of Update's result, so the pose and seat match the state at
        // the moment of the click.
        var state = PeriscopeUtils.GetState(m_cinematicCamera, out var pose, out var seatIndex);
        if(PeriscopeUtils.IsValid(state))
            m_cinematicCamera.Activate(state, pose, seatIndex);
    }
}
