/*
 * Exposes the drillship lever as a computer app that sends the drillship underground or to the
 * surface through the call behaviour's commands. The lever reads as on while there is no command
 * or the command is Underground. Switching on picks the command from the train's current state,
 * and switching off cancels whatever command is active.
 */
using UnityEngine;

public class DrillshipLeverApp : MonoBehaviour, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private CallDrillshipBehaviour m_callDrillship;

    [SerializeField, NotNull] 
    private ComputerAppItem m_item;

    public ComputerAppItem Item => m_item;

    bool IComputerAppRuntime.PersistentState => false;

    public bool IsAvailable => m_callDrillship.TryGetDrillship(out _);

    public bool IsOn 
    { 
        get => m_callDrillship.CurrentCommand is CallDrillshipBehaviour.Command.None or CallDrillshipBehaviour.Command.Underground;
        set => SetIsOn(value);
    }

    private void SetIsOn(bool isOn)
    {
        if (!isOn)
        {
            m_callDrillship.CancelCommand();
        }
        else
        {
            // Without a drillship, switching on does nothing.
            if (m_callDrillship.TryGetDrillship(out var drillship))
            {
                // A train whose state has the Deploy or Surface flag set is sent underground; any
                // other state sends it to the surface.
                const TrainState surfaceState = TrainState.Deploy | TrainState.Surface;
                
                if ((drillship.Train.State & surfaceState) != 0)
                {
                    m_callDrillship.SetCommand(CallDrillshipBehaviour.Command.Underground);
                }
                else
                {
                    m_callDrillship.SetCommand(CallDrillshipBehaviour.Command.Surface);
                }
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
}
