using UnityEngine.Networking;

/// <summary>The payload that an enemy carries to a point of its path and deploys there; clients see whether it is deployed.</summary>
public class PayloadBehaviour : NetworkBehaviour
{
    private bool m_isDeployed;

    public bool IsDeployed
    {
        get => m_isDeployed;
        set
        {
            if (m_isDeployed == value)
                return;
            m_isDeployed = value;
            SetDirtyBit(1);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteBool(m_isDeployed);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) => m_isDeployed = reader.ReadBool();
}
