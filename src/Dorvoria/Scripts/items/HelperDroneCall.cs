/*
 * Exposes network commands for crew members to send a module's drone to a placement or recall it,
 * each with a system chat message. Commands are checked by ValidateCommand and handled on the
 * server.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Implements Server command to deploy drone
/// </summary>
public class HelperDroneCall : NetworkBehaviour
{
    [NotNull]
    [SerializeField]
    private HelperDroneModule m_module = null;

    /// <summary>
    /// Host module
    /// </summary>
    public HelperDroneModule Module => m_module;
    /// <summary>
    /// Drone prefab for interface previews
    /// </summary>
    public virtual HelperDrone PreviewPrefab => m_module.Ui.Manufacturing.Prefab;
    /// <summary>
    /// Whether drone exists
    /// </summary>
    public virtual bool IsDroneAvailable => m_module.Drone != null;

    /// <summary>
    /// Static command descriptors shared by every instance; each unpacks its payload and forwards
    /// it to the virtual handler.
    /// </summary>
    private static readonly CommandCall<HelperDroneCall, VerticalPlacement, bool> m_cmdCallDrone
        = new CommandCall<HelperDroneCall, VerticalPlacement, bool>((comp, data) => comp.OnCmdCallDrone(data.Item1, data.Item2));
    private static readonly CommandCall<HelperDroneCall> m_cmdReturnDrone
        = new CommandCall<HelperDroneCall>((comp, _) => comp.OnCmdReturnDrone());


    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        // The sender must map to a player whom the module's crew allows to use it.
        return sender.TryGetPlayer(out GameObject player) && m_module.PackableModule.Crew.CanUse(player);
    }

    public virtual void RequestDrone(VerticalPlacement target, bool alternativeCall) => m_cmdCallDrone.CallCommand(this, target, alternativeCall);
    public virtual void ReturnDrone() => m_cmdReturnDrone.CallCommand(this);

    protected virtual void OnCmdCallDrone(VerticalPlacement target, bool alternativeCall)
    {
        // A new call replaces any current destination; the chat message uses the surfacing text.
        if (IsDroneAvailable)
        {
            m_module.Drone.Deploy(target);
            m_module.AddSystemChatMessage(true, CommandContext.Player);
        }
    }
    protected virtual void OnCmdReturnDrone()
    {
        // A recall is ignored unless the drone currently has a destination.
        if (m_module.Drone != null && m_module.Drone.HasDestination)
        {
            m_module.Drone.Return();
            m_module.AddSystemChatMessage(false, CommandContext.Player);
        }
    }
}
