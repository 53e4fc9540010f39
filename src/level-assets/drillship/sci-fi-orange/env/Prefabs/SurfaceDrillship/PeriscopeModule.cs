/*
 * Lets the local player use a periscope. Activation is refused with an occupied notification when
 * every slot is taken by other users. Otherwise PeriscopeUtils picks the state and camera
 * placement from the parent cinematic camera, which is then activated.
 */
using System;
using UnityEngine;

public class PeriscopeModule : MonoBehaviour
{
    [NotNull] [SerializeField] private HudNotification m_occupied;
    [NotNull] [SerializeField] private ActiveUsers m_activeUsers;

    private TrainCinematicCamera m_cinematicCamera;

    private void OnEnable()
    {
        // The camera is looked up again on every enable, so a new parent is picked up.
        m_cinematicCamera = GetComponentInParent<TrainCinematicCamera>();
    }

    public void ActivateLocal()
    {
        if (!m_activeUsers.HasFreeSlot && !m_activeUsers.Contains(Player.Local))
        {
            HudNotifications.Add(m_occupied);
            return;
        }

        var state = PeriscopeUtils.GetState(m_cinematicCamera, out var cameraTransform, out var travelLevel);
        m_cinematicCamera.Activate(state, cameraTransform, travelLevel);
    }
}
