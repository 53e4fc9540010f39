/*
 * Splits drone calls into a delivery path and a plain path. A call whose flag matches
 * m_deliveryIsAlternative stores the target and opens the drone inventory window for the local
 * player. A later DispatchDrone sends the stored target through the base request, and the matching
 * command handler then loads items and deploys.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DeliveryDroneCall : HelperDroneCall
{
    public DeliveryDroneModule DeliveryModule => m_deliveryModule;

    [SerializeField, NotNull] private DeliveryDroneModule m_deliveryModule;
    [SerializeField, Tooltip("When true, default drone call is without items")] private bool m_deliveryIsAlternative = true;
    [SerializeField, NotNull] private ActiveUserGameWindow m_activeWindow;
    [SerializeField, NotNull] private ActiveUsers m_users;

    /// <summary>
    /// Set only by a delivery-path RequestDrone, so DispatchDrone must come after one.
    /// </summary>
    private VerticalPlacement m_target;

    public override void RequestDrone(VerticalPlacement target, bool alternativeCall)
    {
        if (m_deliveryIsAlternative == alternativeCall)
        {
            m_target = target;
            m_activeWindow.Window = "DroneInventory";
            m_users.Use(Player.Local);
        }
        else
        {
            base.RequestDrone(target, alternativeCall);
        }
    }

    public void DispatchDrone()
    {
        // Passing m_deliveryIsAlternative makes OnCmdCallDrone take its delivery branch.
        base.RequestDrone(m_target, m_deliveryIsAlternative);
    }

    protected override void OnCmdCallDrone(VerticalPlacement target, bool alternativeCall)
    {
        if (m_deliveryIsAlternative == alternativeCall)
        {
            m_deliveryModule.LoadItemsAndDeploy(target);
            m_deliveryModule.Module.AddSystemChatMessage(true, CommandContext.Player);
        }
        else
        {
            base.OnCmdCallDrone(target, alternativeCall);
        }
    }
}
