/*
 * Exposes the helper drone selection UI as a computer app, available only while the local player's
 * primary drillship has a module with a HelperDroneModule. Switching on creates the UI once,
 * disabled, then activates it with this app; switching off only deactivates it, keeping the
 * instance for reuse.
 */
using UnityEngine;

public class HelperDroneCallApp : MonoBehaviour, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private ToolUser m_user;
    
    [SerializeField, NotNull]
    private ComputerAppItem m_item;

    [SerializeField, NotNull]
    private HelperDroneSelectUi m_selectUiPrefab;
    
    private TrainCrewMember m_crewMember;
    private TrainCore m_train;
    private HelperDroneSelectUi m_instance;

    public ToolUser User => m_user;
    public ComputerAppItem Item => m_item;

    bool IComputerAppRuntime.PersistentState => false;

    public bool IsAvailable => HasDrones();

    public bool IsOn { get => m_instance != null && m_instance.isActiveAndEnabled; set => SetIsOn(value); }

    private void SetIsOn(bool isOn)
    {
        if (isOn)
        {
            if (m_instance == null)
            {
                m_instance = m_selectUiPrefab.InstantiateDisabled();
            }
            m_instance.Activate(this);
        }
        else
        {
            if (m_instance != null)
            {
                m_instance.gameObject.SetActive(false);
            }
        }
    }

    void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocalPlayer)
    {
        if (isLocalPlayer)
        {
            SetIsOn(isOn);
        }
    }
    
    public bool TryGetDrillship(out TrainCore train)
    {
        // Both lookups go through the cached fields m_crewMember and m_train; if either fails,
        // train is null and false is returned.
        if (Player.Local.TryCacheComponentSafe(ref m_crewMember) && m_crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_train))
        {
            train = m_train;

            return true;
        }

        train = null;
        return false;
    }
    
    public bool HasDrones()
    {
        if (TryGetDrillship(out var train))
        {
            // Stops at the first module carrying a HelperDroneModule; no drillship or no such
            // module gives false.
            foreach (PackableModule module in train.Modules)
            {
                if (module.TryGetComponent<HelperDroneModule>(out _))
                {
                    return true;
                }
            }
        }

        return false;
    }
}
