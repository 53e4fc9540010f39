using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The apps of a player's hand computer (components in the player's hierarchy): switches them on and off.
/// Apps keeping their state (e.g. the flashlight) are switched on every machine and saved with the player.
/// </summary>
public class HandComputerRuntime : NetworkBehaviour, IPersistentBehaviour<DataHandComputerRuntime>
{
    private static readonly CommandCall<HandComputerRuntime, ComputerAppItem, bool> m_cmdSetState =
        new CommandCall<HandComputerRuntime, ComputerAppItem, bool>((x, data) => x.OnCmdSetState(data.Item1, data.Item2));
    private static readonly RpcCall<HandComputerRuntime, ComputerAppItem, bool> m_rpcSetState =
        new RpcCall<HandComputerRuntime, ComputerAppItem, bool>((x, data) => x.OnRpcSetState(data.Item1, data.Item2));

    [SerializeField, NotNull]
    private Tools m_user;

    private IComputerAppRuntime[] m_apps;

    public Tools User => m_user;

    private IComputerAppRuntime[] Apps => m_apps ?? (m_apps = GetComponentsInChildren<IComputerAppRuntime>(true));

    public bool TryGetApp(ComputerAppItem item, out IComputerAppRuntime app)
    {
        foreach (var x in Apps)
        {
            if (x.Item == item)
            {
                app = x;
                return true;
            }
        }

        app = null;
        return false;
    }

    public bool IsOn(ComputerAppItem item) => TryGetApp(item, out var app) && app.IsOn;

    /// <summary>Whether the player has the app, and if so whether it is on and can be switched now.</summary>
    public bool TryGetState(ComputerAppItem item, out bool isOn, out bool isAvailable)
    {
        bool found = TryGetApp(item, out var app);
        isOn = found && app.IsOn;
        isAvailable = found && app.IsAvailable;
        return found;
    }

    /// <summary>
    /// Switches the app on or off for the local player; false when the player has no such app or it isn't available.
    /// </summary>
    public bool Toggle(ComputerAppItem item)
    {
        if (!TryGetApp(item, out var app) || !app.IsAvailable)
            return false;

        bool isOn = !app.IsOn;
        app.SetState(isOn, false, true);
        if (app.PersistentState)
            m_cmdSetState.CallCommand(this, item, isOn);
        return true;
    }

    private void OnCmdSetState(ComputerAppItem item, bool isOn)
    {
        m_rpcSetState.CallRpc(this, item, isOn);
    }

    private void OnRpcSetState(ComputerAppItem item, bool isOn)
    {
        if (!isLocalPlayer && TryGetApp(item, out var app))
            app.SetState(isOn, false, false);
    }

    void IPersistentBehaviourBase<DataHandComputerRuntime>.Save(DataHandComputerRuntime data)
    {
        data.ActiveApps.Clear();
        foreach (var app in Apps)
        {
            if (app.PersistentState && app.IsOn)
                data.ActiveApps.Add(app.Item);
        }
    }

    void IPersistentBehaviour<DataHandComputerRuntime>.Load(DataHandComputerRuntime data)
    {
        foreach (var app in Apps)
        {
            if (app.PersistentState)
                app.SetState(data.ActiveApps.Contains(app.Item), true, isLocalPlayer);
        }
    }
}
