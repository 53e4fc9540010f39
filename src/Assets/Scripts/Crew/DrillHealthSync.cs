/*
 * Writes the drill part's functional flag ahead of the base health data. Deserialization reads it
 * first, in the same order, and applies it through SetFunctionalClient before the base health is
 * read.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Synchronizes health including the functionality of the drill.
/// </summary>
public class DrillHealthSync : HealthSync
{
    [NotNull]
    [SerializeField] private DrillHealth m_drillHealth;

    /// <inheritdoc/>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_drillHealth.IsFunctional);
        base.OnSerialize(writer, initialState);

        return true;
    }

    /// <inheritdoc/>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_drillHealth.SetFunctionalClient(reader.ReadBool());
        base.OnDeserialize(reader, initialState);
    }
}
