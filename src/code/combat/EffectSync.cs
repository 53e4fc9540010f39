/*
 * Syncs the enabled flag over the network; each enable or disable toggles the effects object and
 * marks the behaviour dirty, and clients apply the received flag.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EffectSync : NetworkBehaviour
{
    [NotNull]
    [SerializeField]
    private Object m_effects;

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(enabled);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        enabled = reader.ReadBool();
    }

    private void OnEnable() 
    {
        m_effects.SetActive(true);
        // Setting every dirty bit makes the next update send the flag.
        SetDirtyBit(~0u);
    }

    private void OnDisable()
    {
        m_effects.SetActive(false);
        SetDirtyBit(~0u);
    }
}
