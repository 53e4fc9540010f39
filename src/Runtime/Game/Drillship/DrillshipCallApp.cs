/*
 * Exposes drillship calling as a computer app: it reads as on while the current command is
 * ToPlayer, is available only while a drillship can be found, and switching sets or cancels that
 * command.
 */
using UnityEngine;

public class DrillshipCallApp : MonoBehaviour, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private CallDrillshipBehaviour m_callDrillship;

    [SerializeField, NotNull]
    private ComputerAppItem m_item;

    public ComputerAppItem Item => m_item;

    bool IComputerAppRuntime.PersistentState => false;

    public bool IsAvailable => m_callDrillship.TryGetDrillship(out _);

    public bool IsOn { get => m_callDrillship.CurrentCommand == CallDrillshipBehaviour.Command.ToPlayer; set => SetIsOn(value); }

    private void SetIsOn(bool isOn)
    {
        if (isOn)
        {
            m_callDrillship.SetCommand(CallDrillshipBehaviour.Command.ToPlayer);
        }
        else
        {
            // Cancels only a ToPlayer command, so switching off leaves any other active command in
            // place.
            if (m_callDrillship.CurrentCommand == CallDrillshipBehaviour.Command.ToPlayer)
            {
                m_callDrillship.CancelCommand();
            }
        }
    }

    /// <summary>
    /// State changes are applied only for the local player; others are ignored.
    /// </summary>
    void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocalPlayer)
    {
        if (isLocalPlayer)
        {
            SetIsOn(isOn);
        }
    }
}
