/*
 * Base computer app that opens and closes a game window screen through the GameWindowManager and
 * reads as on while that screen is open. Only local-player state changes act, and subclasses
 * override IsAvailable to gate opening.
 */
using UnityEngine;

public class GameWindowApp : MonoBehaviour, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private ComputerAppItem m_item;
    
    [SerializeField, NotNull]
    private GameWindow m_screenPrefab;

    ComputerAppItem IComputerAppRuntime.Item => m_item;

    bool IComputerAppRuntime.PersistentState => false;

    public virtual bool IsAvailable => true;
    public bool IsOn => UiScreenManager<GameWindowManager>.Instance.IsOpened(m_screenPrefab);

    private void ToggleGameWindow(bool isOn)
    {
        if (!isOn)
        {
            UiScreenManager<GameWindowManager>.Instance.Close(m_screenPrefab);
        }
        else
        {
            // Opens only when not already open and available, in the current top screen context;
            // closing is never gated by availability.
            if (!UiScreenManager<GameWindowManager>.Instance.IsOpened(m_screenPrefab) && IsAvailable)
            {
                UiScreenManager<GameWindowManager>.Instance.Open(m_screenPrefab, UiScreenManager<GameWindowManager>.Instance.TopScreenContext);
            }
        }
    }

    void IComputerAppRuntime.SetState(bool isOn, bool isInitialState, bool isLocal)
    {
        if (isLocal)
        {
            ToggleGameWindow(isOn);
        }
    }
}
