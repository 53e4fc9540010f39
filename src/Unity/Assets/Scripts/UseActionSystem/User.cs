using System;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Player component used for describing use of <see cref="IUseComponent"/> objects.
/// Identifies which objects is user using (<see cref="ActiveUsers"/>) and
/// tests use conditions.
/// </summary>
[DisallowMultipleComponent]
public class User : NetworkBehaviour
{
    public delegate void ChangedDelegate(ActiveUsers previous, ActiveUsers current);

    /// <summary>
    /// Network static RPC call linked with <see cref="SetUseObject(NetworkInstanceId)"/>.
    /// </summary>
    private readonly static RpcCall<User, NetworkInstanceId>
    m_rpcSetUseObject = new RpcCall<User, NetworkInstanceId>((comp, data) => comp.SetUseObject(data));

    /// <summary>
    /// Network static command call linked with <see cref="OnCmdSetUseObject(NetworkIdentity)"/>.
    /// </summary>
    private readonly static CommandCall<User, NetworkIdentity>
    m_cmdSetUseObject = new CommandCall<User, NetworkIdentity>((comp, data) => comp.OnCmdSetUseObject(data));

    /// <summary>
    /// Current use object. Null if no object is being used.
    /// </summary>
    private ActiveUsers m_useObject;

    /// <summary>
    /// Used only on client for finding <see cref="ActiveUsers"/> instance.
    /// </summary>
    private NetworkInstanceId m_clientUseObjectId;

    /// <summary>
    /// Routine for testing or rules of use while using an object. (<see cref="UseConditionList{T}.Test(T, UseConditionMode, out UseConditionInfo)"/>)
    /// </summary>
    private RoutineRun m_testRules;

    /// <summary>
    /// Action called after <see cref="UseObject"/> changes.
    /// </summary>
    public event ChangedDelegate UseObjectChanged;

    /// <summary>
    /// Currenty used object.
    /// </summary>
    [Display(29)]
    public NetworkReference<ActiveUsers> UseObject => new NetworkReference<ActiveUsers>(m_useObject, m_clientUseObjectId);

    protected virtual void Awake()
    {
        m_testRules = new RoutineRun(this, RetestRulesRoutine);
    }

    protected virtual void OnDisable()
    {
        // this instance is public player instance and is set by authority
        if (NetworkServer.active || NetworkClient.active)
        {
            Use(null);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteNetworkId(m_useObject != null ? m_useObject.netId : default);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            m_clientUseObjectId = reader.ReadNetworkId();
        }
        else
        {
            SetUseObject(reader.ReadNetworkId());
        }
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        // received deserialize before client spawn, try to get instance
        if (m_useObject == null && TryGetValue(m_clientUseObjectId, out m_useObject))
        {
            UseObjectChanged?.Invoke(null, m_useObject);
        }
    }

    /// <summary>
    /// Called by <see cref="ActiveUsers.OnClientSpawn"/> on client side.
    /// Required for finding <see cref="ActiveUsers"/> if it was not available when deserializing on client.
    /// </summary>
    /// <param name="useObject">Valid instance of <see cref="ActiveUsers"/>.</param>
    internal void OnClientSpawn(ActiveUsers useObject)
    {
        CheckConsistency(useObject);

        // relink if not linked
        if (m_useObject == null && useObject.netId == m_clientUseObjectId)
        {
            m_useObject = useObject;
            UseObjectChanged?.Invoke(null, m_useObject);
        }
    }

    /// <summary>
    /// Called by <see cref="ActiveUsers.OnDeactivate"/> from pooling to reset helpers.
    /// </summary>
    /// <param name="useObject">Valid instance of <see cref="ActiveUsers"/>.</param>
    internal void OnDeactivate(ActiveUsers useObject)
    {
        CheckConsistency(useObject);

        if (NetworkServer.active)
        {
            SetUseObjectServer(null);
        }
        else
        {
            SetUseObject(default, null);
        }
    }

    private object RetestRulesRoutine()
    {
        // if rules are no longer valid, stop using it
        if (!m_useObject.TestRules(gameObject))
        {
            Use(null);
        }
        return null;
    }

    /// <summary>
    /// Sets or removes <see cref="UseObject"/>.
    /// </summary>
    /// <param name="useObject">Valid active users instance to use, or null to end use.</param>
    /// <returns>
    /// True on use success, false on test failed.
    /// </returns>
    public bool Use(ActiveUsers useObject)
    {
        // nothing to change - success
        if (UseObject == useObject)
        {
            return true;
        }

        // test rules of adding user
        if (useObject != null && !useObject.TestRules(gameObject))
        {
            return false;
        }

        // client should wait for server success
        if (NetworkServer.active)
        {
            SetUseObjectServer(useObject);
        }
        else
        {
            // send use command to server
            m_cmdSetUseObject.CallCommand(this, useObject != null ? useObject.netIdentity : null);

            // don't use RPC to achieve smooth movements in moving platform or vehicle, it will be later corrected by server
            SetUseObject(useObject != null ? useObject.netId : default, useObject);
        }

        return true;
    }

    private void SetUseObject(NetworkInstanceId useObjectNetId)
    {
        SetUseObject(useObjectNetId, TryGetValue(useObjectNetId, m_useObject));
    }

    private void SetUseObject(NetworkInstanceId useObjectNetId, ActiveUsers useObject)
    {
        // do not test for m_useObject != null because netID could be same as invalid object!
        if (m_clientUseObjectId != useObjectNetId)
        {
            var previous = m_useObject;
            m_clientUseObjectId = useObjectNetId;
            m_useObject = useObject;

            if (previous != m_useObject)
            {
                UseObjectChanged?.Invoke(previous, m_useObject);
            }
        }
    }

    private void SetUseObjectServer(ActiveUsers useObject)
    {
        if (m_useObject != useObject)
        {
            var previous = m_useObject;

            if (m_useObject != null)
            {
                m_useObject.RemoveUserInternal(this);
            }

            m_useObject = useObject;

            if (m_useObject != null)
            {
                m_useObject.AddUserInternal(this);
            }

            SetDirtyBit(uint.MaxValue);

            // enable or disable test rules routine
            m_testRules.IsRunning = m_useObject != null;

            // backward event
            UseObjectChanged?.Invoke(previous, m_useObject);
        }
    }

    private static bool TryGetValue(NetworkInstanceId netId, out ActiveUsers useObject)
    {
        useObject = null;
        return NetworkReference<ActiveUsers>.TryGetClientValue(netId, ref useObject) && useObject != null;
    }

    private static ActiveUsers TryGetValue(NetworkInstanceId netId, ActiveUsers useObject)
    {
        if (!NetworkReference<ActiveUsers>.TryGetClientValue(netId, ref useObject))
        {
            return null;
        }
        return useObject;
    }

    private void CheckConsistency(ActiveUsers useObject)
    {
        if (UseObject.NetId != useObject.netId)
        {
            Debug.LogWarning($"{nameof(User)} and {nameof(UseObject)} inconsistency, user: {name}, current use object: {UseObject}, got event from: {useObject.name}", gameObject);
        }
    }

    private void OnCmdSetUseObject(NetworkIdentity useObjectIdentity)
    {
        ActiveUsers useObject = useObjectIdentity.TryGetComponentSafe<ActiveUsers>();

        if (m_useObject != useObject)
        {
            // received object must be rejected since it is not accessible by rules
            if (useObject != null && !useObject.TestRules(gameObject))
            {
                useObject = null;
            }

            SetUseObjectServer(useObject);
        }

        // always invoke result since client expects response
        m_rpcSetUseObject.CallRpc(this, CommandContext.Sender, m_useObject != null ? m_useObject.netId : default);
    }
}
