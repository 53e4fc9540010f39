/*
 * Holds a mission's IDataProvider for other components to read or set.
 */
using UnityEngine;

public class MissionReference : MonoBehaviour
{
    private IDataProvider m_mission;
    public IDataProvider Mission
    {
        get => m_mission;
        set => m_mission = value;
    }
}
