/*
 * Holds a drillship's logo as a resource plus a flag for showing the local player's logo, kept in
 * step over the network and in saves. Deserialization and loading both go through SetLogo, which
 * marks the behaviour dirty and raises Changed only when either value differs.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Logo of a drillship, shown on it, on its markers and passed on to its drones and wreck parts.</summary>
public class DrillshipLogo : NetworkBehaviour, IPersistentBehaviour<DataDrillshipLogo>
{
    [SerializeField, Tooltip("Logo resource (a sprite)")]
    private ResourceDefinition m_logo;

    [SerializeField, Tooltip("Shows the player's own logo instead of the logo resource")]
    private bool m_usesPlayerLogo;

    public event Action Changed;

    public ResourceDefinition LogoResource => m_logo;

    public bool UsesPlayerLogo => m_usesPlayerLogo;

    /// <summary>
    /// The player-logo flag wins over the resource; with neither set the sprite is null.
    /// </summary>
    public Sprite Sprite => m_usesPlayerLogo ? LocalPlayerLogo.Sprite : m_logo != null ? m_logo.GetIcon() : null;

    public void SetLogo(ResourceDefinition logo, bool usesPlayerLogo)
    {
        if (m_logo == logo && m_usesPlayerLogo == usesPlayerLogo)
            return;

        m_logo = logo;
        m_usesPlayerLogo = usesPlayerLogo;
        SetDirtyBit(uint.MaxValue);
        Changed?.Invoke();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.SerializeDefinition(m_logo);
        writer.WriteBool(m_usesPlayerLogo);
        // The whole state is written every time, initial or not, in the order OnDeserialize reads
        // it back.
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // C# evaluates arguments left to right, so the definition is read before the bool,
        // matching the write order.
        SetLogo(reader.DeserializeDefinition() as ResourceDefinition, reader.ReadBool());
    }

    void IPersistentBehaviourBase<DataDrillshipLogo>.Save(DataDrillshipLogo data)
    {
        data.Sprite = m_logo;
        data.UsesPlayerLogo = m_usesPlayerLogo;
    }

    void IPersistentBehaviour<DataDrillshipLogo>.Load(DataDrillshipLogo data)
    {
        SetLogo(data.Sprite, data.UsesPlayerLogo);
    }
}
