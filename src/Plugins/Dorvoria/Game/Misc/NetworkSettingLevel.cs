/*
 * Shows one object from a list of level objects, keeps that choice in step over the network and
 * saves it with persistent data. Setting ActiveLevel to a new value, receiving state, loading and
 * PostLoad all end in ActivateLevel, which hides the other objects, shows the chosen one if its
 * index is in range, and marks the state dirty so OnSerialize sends the index again. A negative
 * index travels as a null value and is read back as -1, which hides every object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetworkSettingLevel : NetworkBehaviour, IPersistentBehaviour<DataSettingLevel>, IPersistentBehaviourPostLoad
{
    [NotNull, SerializeField]
    private GameObject[] m_levelObjects = EmptyArray<GameObject>.Value;
    [SerializeField]
    private int m_activeLevel;

    public int ActiveLevel
    {
        get => m_activeLevel;
        set
        {
            if (m_activeLevel != value)
            {
                m_activeLevel = value;
                ActivateLevel();
            }
        }
    }
    
    public int Count => m_levelObjects.Length;

    private void Awake()
    {
        ActivateLevel();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Negative indexes become null, so -1 writes null and 3 writes 3.
        writer.WriteNullablePackedUInt(m_activeLevel < 0 ? null : (uint)m_activeLevel);
        return true;
    }
    
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var activeLevel = reader.ReadNullablePackedUInt();
        ActiveLevel = activeLevel.HasValue ? (int)activeLevel.Value : -1;
    }
    
    public void SetNextLevel()
    {
        // Wraps to the first object: with 4 objects, level 3 goes to 0, and -1 also goes to 0.
        // With no objects the modulo divides by zero and throws.
        ActiveLevel = (ActiveLevel + 1) % m_levelObjects.Length;
    }

    private void ActivateLevel()
    {
        for (var i = 0; i < m_levelObjects.Length; ++i)
        {
            if (i != m_activeLevel)
                m_levelObjects[i].SetActive(false);
        }

        // An index of -1 or one at or past Count leaves every object hidden.
        if (m_activeLevel >= 0 && m_activeLevel < m_levelObjects.Length)
            m_levelObjects[m_activeLevel].SetActive(true);
        
        // Setting every bit makes sure the new index is sent, whatever bits the base class checks.
        SetDirtyBit(0xFFFFFFFF);
    }

    void IPersistentBehaviourBase<DataSettingLevel>.Save(DataSettingLevel data)
    {
        data.Level = m_activeLevel;
    }

    void IPersistentBehaviour<DataSettingLevel>.Load(DataSettingLevel data)
    {
        ActiveLevel = data.Level;
    }

    /// <summary>
    /// Load goes through the ActiveLevel setter, which skips ActivateLevel when the loaded value
    /// equals the current one, so this call makes sure the objects match the loaded level.
    /// </summary>
    void IPersistentBehaviourPostLoad.PostLoad()
    {
        ActivateLevel();
    }
}
