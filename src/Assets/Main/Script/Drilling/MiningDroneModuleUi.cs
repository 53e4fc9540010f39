/*
 * Hooks the helper module UI's Updated event and, while the module's living, Idle drone cannot
 * unload, overrides the state icon with a cargo-full sprite, zero progress and medium severity.
 */
using UnityEngine;

public class MiningDroneModuleUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private MiningDroneModule m_module;

    [NotNull]
    [SerializeField]
    private Sprite m_cargoFull;
    
    private HelperDroneModuleUi.UpdateHandler m_uiUpdated;

    public MiningDroneModule MiningModule => m_module;

    private void Awake()
    {
        // The delegate is stored so OnDestroy removes the same handler.
        m_uiUpdated = OnUiUpdated;
        m_module.Module.Ui.Updated += m_uiUpdated;
    }

    private void OnDestroy()
    {
        m_module.Module.Ui.Updated -= m_uiUpdated;
    }

    private void OnUiUpdated(ref HelperDroneModuleUi.Data data)
    {
        if (m_module.DroneCannotUnload && m_module.Module.IsDroneAlive && m_module.Module.Drone != null && m_module.Module.Drone.CurrentState == HelperDroneState.Idle)
        {
            data.StateIcon = m_cargoFull;
            data.StateProgress = 0f;
            data.Severity = HelperDroneModuleUi.UiSeverity.Medium;
        }
    }
}
