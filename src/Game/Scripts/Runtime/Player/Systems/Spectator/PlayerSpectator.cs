/*
 * Gives the local player a free spectator camera and shows other players where that spectator is.
 * The owner's Update notices when its spectator instance turns on or off and sends that change.
 * While spectating, it streams the spectator pose at most once per command interval. The server
 * stores the pose and marks the object dirty. Other clients read it in OnDeserialize, and
 * SetSpectatorPreview moves a preview object toward it. The spectator pose is also saved and
 * restored with the player.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

public class PlayerSpectator : NetworkBehaviour, IPersistentBehaviour<DataPlayerSpectator>, IPersistentSaveCondition
{
    [NotNull]
    [SerializeField]
    private PlayerController m_controller;

    [NotNull]
    [SerializeField]
    private Spectator m_prefab;

    [SerializeField]
    [Tooltip("Input component which provides game input")]
    private InputComponent m_gameInput;

    [NotNull]
    [SerializeField]
    private InputActionReference m_activate;

    [NotNull]
    [SerializeField]
    private GameObject m_previewPrefab;

    [SerializeField]
    private float m_commandInterval = 1.0f / 30;
    
    [Validate("Spectator prefab should be inactive")]
    protected bool IsSpectatorPrefabInactive => !m_prefab.gameObject.activeSelf;

    private Spectator m_instance;
    private GameObject m_previewInstance;
    private bool m_enabled;
    private Vector3 m_position;
    private Quaternion m_rotation;
    /// <summary>
    /// Time by which the preview should reach the last received pose; set one command interval
    /// after each update arrives.
    /// </summary>
    private double m_interpolationTarget;
    private double m_lastSendTime;

    public Spectator Spectator => m_instance;
    
    private static readonly CommandCall<PlayerSpectator, bool, Vector3, Quaternion> m_cmdEnableSpectator = new CommandCall<PlayerSpectator, bool, Vector3, Quaternion>((comp, data) => comp.OnCmdEnableSpectator(data.Item1, data.Item2, data.Item3));
    private static readonly CommandCall<PlayerSpectator, Vector3, Quaternion> m_cmdUpdateTransform = new CommandCall<PlayerSpectator, Vector3, Quaternion>((comp, data) => comp.OnCmdUpdatePosition(data.Item1, data.Item2), false, 1);

    private void Awake()
    {
        // Pose updates use the unreliable default channel, and the send interval is half the
        // command interval: 1/60 s with the default 1/30 s.
        m_channel = Channels.DefaultUnreliable;
        m_sendInterval = m_commandInterval * 0.5f;
    }

    private void Update()
    {
        if (isLocalPlayer)
        {
            // The activation input only counts when game input is present and the game runs in dev
            // mode or the editor.
            if (m_gameInput != null && m_gameInput.HasInput && DevMode.EnabledOrEditor && m_activate.action.triggered)
                EnableSpectator();

            // Activity is read from the spectator object itself, so anything that deactivates that
            // object also turns spectating off on the network.
            bool isActive = m_instance != null && m_instance.gameObject.activeInHierarchy;
            if (m_enabled != isActive)
            {
                m_enabled = isActive;
                m_cmdEnableSpectator.CallCommand(this, m_enabled, m_instance.transform.position, m_instance.transform.rotation);
                SetDirtyBit(uint.MaxValue);
            }
            
            // Throttles pose commands to about 30 per second with the default interval.
            if (m_enabled && Time.timeAsDouble > m_lastSendTime + m_commandInterval)
            {
                m_lastSendTime = Time.timeAsDouble;
                m_cmdUpdateTransform.CallCommand(this, m_instance.transform.position, m_instance.transform.rotation);
                SetDirtyBit(uint.MaxValue);
            }
        }
        else if (NetworkClient.active)
        {
            SetSpectatorPreview();
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_enabled);
        writer.WriteVector3(m_position);
        writer.WriteQuaternion(m_rotation);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        bool isEnabled = reader.ReadBool();
        Vector3 position = reader.ReadVector3();
        Quaternion rotation = reader.ReadQuaternion();
        
        // The local player owns the pose, so it ignores its own serialized copy.
        if (!isLocalPlayer)
        {
            m_enabled = isEnabled;
            m_position = position;
            m_rotation = rotation;   
            m_interpolationTarget = Time.timeAsDouble + m_commandInterval;
        }
    }
    
    private void SetSpectatorPreview()
    {
        if (m_enabled)
        {
            if (m_previewInstance == null)
            {
                m_previewInstance = Instantiate(m_previewPrefab);
                if (m_previewInstance.TryGetComponent(out PlayerSpectatorPreview preview) && gameObject.TryGetComponent(out Player player))
                {
                    preview.Player = player;
                }
                // A target of zero makes the first frame snap to the received pose instead of
                // interpolating.
                m_interpolationTarget = 0;
            }

            Vector3 position = m_position;
            Quaternion rotation = m_rotation;
            
            double timeAsDouble = Time.timeAsDouble;
            if (timeAsDouble < m_interpolationTarget)
            {
                // t rises from 0 to 1 over one interval; with 1/30 s and 1/60 s remaining, t is
                // 0.5 and the preview moves halfway from where it is now toward the received pose.
                float t = 1 - (float)(m_interpolationTarget - timeAsDouble) / m_commandInterval;
                position = Vector3.Lerp(m_previewInstance.transform.position, position, t);
                rotation = Quaternion.Slerp(m_previewInstance.transform.rotation, rotation, t);
            }
            
            m_previewInstance.transform.SetPositionAndRotation(position, rotation);
            m_previewInstance.SetActive(true);
        }
        else if (m_previewInstance != null)
        {
            m_previewInstance.SetActive(false);
        }
    }

    public Spectator EnableSpectator()
    {
        var instance = GetSpectator();
        instance.gameObject.SetActive(true);
        return instance;
    }

    /// <summary>
    /// Created once, kept inactive and placed two units above the player; EnableSpectator then
    /// activates it.
    /// </summary>
    private Spectator GetSpectator()
    {
        if (m_instance == null)
        {
            m_instance = Instantiate(m_prefab);
            m_instance.gameObject.SetActive(false);
            m_instance.Player = m_controller;
            m_instance.transform.position = transform.position + Vector3.up * 2;
        }

        return m_instance;
    }

    private void OnCmdEnableSpectator(bool enable, Vector3 position, Quaternion rotation)
    {
        m_position = position;
        m_rotation = rotation;
        
        // The pose is always stored, but here the dirty bit is set only when the enabled state
        // changes; later pose commands mark the object dirty themselves.
        if (m_enabled != enable)
        {
            m_enabled = enable;
            SetDirtyBit(uint.MaxValue);    
        }
    }

    private void OnCmdUpdatePosition(Vector3 position, Quaternion rotation)
    {
        // An unchanged pose does not mark the object dirty, so nothing is resent.
        if (m_position != position || m_rotation != rotation)
        {
            m_position = position;
            m_rotation = rotation;
            SetDirtyBit(uint.MaxValue);    
        }
    }

    /// <summary>
    /// Save reads the instance transform, so saving waits until a spectator has been created.
    /// </summary>
    bool IPersistentSaveCondition.ShouldSave() => m_instance != null;

    void IPersistentBehaviourBase<DataPlayerSpectator>.Save(DataPlayerSpectator data)
    {
        data.Position = m_instance.transform.position;
        data.Rotation = m_instance.transform.rotation;
    }

    void IPersistentBehaviour<DataPlayerSpectator>.Load(DataPlayerSpectator data)
    {
        // Save data with both values at their defaults leaves the spectator untouched.
        if (data.Position != default || data.Rotation != default)
        {
            m_position = data.Position;
            m_rotation = data.Rotation;
            GetSpectator().transform.SetPositionAndRotation(data.Position, data.Rotation);
        }
    }
}
