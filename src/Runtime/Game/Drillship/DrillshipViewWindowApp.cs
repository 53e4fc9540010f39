/*
 * A game window app that is available only while the hand computer tool has a core that can be
 * remote controlled.
 */
using UnityEngine;

public class DrillshipViewWindowApp : GameWindowApp, IComputerAppRuntime
{
    [SerializeField, NotNull]
    private HandComputerDefaultTool m_handComputerTool;

    public override bool IsAvailable => m_handComputerTool.Core != null && m_handComputerTool.Core.CanBeRemoteControlled;
}
