/*
 * While enabled, eases the turret's remote controller camera field of view toward m_zoomFov while
 * AltFire is held and back to the original value otherwise. That original value is restored on
 * disable.
 */
using UnityEngine;

public class TurretZoom : MonoBehaviour
{
    [SerializeField]
    private float m_zoomFov = 30;
    [SerializeField]
    private float m_zoomDegreesPerSecond = 50;
    [NotNull]
    [SerializeField]
    private Turret m_turret;

    private Camera m_camera;
    private TurretController m_controller;
    private float m_originalFov;

    private void OnEnable()
    {
        // Without a controller or camera the component disables itself, so Update never runs with
        // a null camera.
        if (m_turret.RemoteController.TryGetComponentSafe(out m_controller) && m_controller.Camera != null)
        {
            m_camera = m_controller.Camera;
            m_originalFov = m_camera.fieldOfView;
        }
        else
        {
            enabled = false;
        }
    }

    private void OnDisable()
    {
        if (m_camera != null)
        {
            m_camera.fieldOfView = m_originalFov;
            m_camera = null;
        }
    }

    private void Update()
    {
        float targetFov = m_controller.Input.AltFire ? m_zoomFov : m_originalFov;
        // MoveTowards caps each step: at 50 degrees per second and 0.02 s frames the field of view
        // changes at most 1 degree per frame, so 60 to 30 takes 0.6 s.
        m_camera.fieldOfView = Mathf.MoveTowards(m_camera.fieldOfView, targetFov, m_zoomDegreesPerSecond * Time.deltaTime);
    }
}
