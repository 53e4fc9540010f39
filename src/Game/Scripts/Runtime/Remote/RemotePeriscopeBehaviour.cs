/*
 * Computer app that drives the periscope view of the local player's primary drillship camera. The
 * app is available only while that camera can be found, and it reports itself as on while the
 * periscope is active. It switches the camera on or off only for the local player.
 */
using UnityEngine;

public class RemotePeriscopeBehaviour : MonoBehaviour, IComputerAppRuntime
{
    [NotNull]
    [SerializeField]
    private ComputerAppItem m_item;

    [SerializeField]
    private bool m_allowCinematicCamera = true;

    private TrainCrewMember m_crewMember;
    private TrainCinematicCamera m_camera;

    public bool AllowCinematicCamera
    {
        get => m_allowCinematicCamera;
        set => m_allowCinematicCamera = value;
    }
    
    ComputerAppItem IComputerAppRuntime.Item => m_item;
    bool IComputerAppRuntime.PersistentState => false;

    bool IComputerAppRuntime.IsAvailable => TryGetDrillshipCamera(out _);

    bool IComputerAppRuntime.IsOn => TryGetDrillshipCamera(out var camera) && camera.IsPeriscopeActive;

    void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocalPlayer)
    {
        if (isLocalPlayer && TryGetDrillshipCamera(out var camera))
        {
            if (isOn)
            {
                ActivateCamera(camera);
            }
            else
            {
                camera.DeactivateCamera();
            }
        }
    }

    public void Activate()
    {
        if (TryGetDrillshipCamera(out var camera))
        {
            ActivateCamera(camera);
        }
    }

    private bool TryGetDrillshipCamera(out TrainCinematicCamera cinematicCamera)
    {
        // Fails when the local player has no crew member, or when that member's primary drillship
        // has no cinematic camera.
        if (Player.Local.TryCacheComponentSafe(ref m_crewMember) && 
            m_crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_camera))
        {
            cinematicCamera = m_camera;
            return true;
        }

        cinematicCamera = null;
        return false;
    }

    private void ActivateCamera(TrainCinematicCamera cinematicCamera)
    {
        var state = PeriscopeUtils.GetState(cinematicCamera, out var transform, out int viewIndex);
        // When cinematic views are not allowed, a cinematic state is downgraded to WrongState
        // before activation.
        if (!m_allowCinematicCamera && state == PeriscopeUtils.State.CinematicCamera)
        {
            state = PeriscopeUtils.State.WrongState;
        }
        
        cinematicCamera.Activate(state, in transform, viewIndex);
    }
}
