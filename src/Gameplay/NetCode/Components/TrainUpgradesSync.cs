/*
 * Replicates the train's upgrades over the network by passing serialization straight to the
 * TrainUpgrades component on the same object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TrainUpgradesSync : NetworkBehaviour
{
    [SerializeField, NotNull]
    private TrainUpgrades m_upgrades = null;

    protected override void Reset()
    {
        base.Reset();

        // When the component is reset, it fills the reference from the same GameObject.
        m_upgrades = GetComponent<TrainUpgrades>();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // True is passed on the initial state or when any sync-var dirty bit is set.
        return m_upgrades.Serialize(writer, initialState || syncVarDirtyBits != 0);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_upgrades.Deserialize(reader);
    }
}
