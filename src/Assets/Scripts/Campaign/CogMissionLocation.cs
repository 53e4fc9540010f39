/*
 * Scene component that lists a location's landing sites and structure slots and records which
 * mission currently holds the location.
 */
using UnityEngine;

#pragma warning disable 0649

public class CogMissionLocation : MonoBehaviour
{
    [SerializeField, NotNull] private SceneObjectIdentifier m_sceneId;

    [SerializeField, NotNull]
    private LandingSite[] m_sites = EmptyArray<LandingSite>.Value;
    [SerializeField, NotNull]
    private StructureLocation[] m_locations = EmptyArray<StructureLocation>.Value;

    public SceneObjectIdentifier SceneId => m_sceneId;
    public ArrayReader<LandingSite> Sites => m_sites;
    public ArrayReader<StructureLocation> Locations => m_locations;

    /// <summary>
    /// Null while no mission holds the location; IsUseableLocation compares it with the requesting
    /// mission when exclusive use is needed.
    /// </summary>
    CogMission m_activeMission;
    [Display]
    public CogMission ActiveMission { get => m_activeMission; set => SetActiveMission(value); }

    void SetActiveMission(CogMission newActiveMission)
    {
        m_activeMission = newActiveMission;
    }
}
