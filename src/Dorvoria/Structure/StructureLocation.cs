/*
 * Marks a spot where a structure can stand and exposes its scene id, tags, agent spawn points and
 * patrol path. Assigning Structure shows the spot's own renderers only while it is empty. Reset
 * fills the renderers from children and the spawn locations and scene id from this object.
 */
using UnityEngine;

public class StructureLocation : MonoBehaviour
{
    [NotNull, SerializeField] private SceneObjectIdentifier m_sceneId;
    [SerializeField] private TargetTags m_tags;
    [NotNull, SerializeField] private AgentSpawnLocations m_agentSpawnLocations;
    [NotNull, SerializeField] private PatrolPath m_patrolPath;
    [NotNull, SerializeField] private Renderer[] m_renderers = EmptyArray<Renderer>.Value;

    private Structure m_structure;

    public SceneObjectIdentifier SceneId => m_sceneId;
    public TargetTags Tags => m_tags;
    public AgentSpawnLocations AgentSpawnLocations => m_agentSpawnLocations;
    public PatrolPath PatrolPath => m_patrolPath;

    /// <summary>
    /// Setting goes through SetStructure so renderer visibility always follows occupancy.
    /// </summary>
    [Display] public Structure Structure { get => m_structure; set => SetStructure(value); }

    private void Reset()
    {
        m_renderers = GetComponentsInChildren<Renderer>();
        TryGetComponent(out m_agentSpawnLocations);
        TryGetComponent(out m_sceneId);
    }

    private void SetStructure(Structure newStructure)
    {
        m_structure = newStructure;

        ToggleRenderers(m_structure == null);
    }

    private void ToggleRenderers(bool enabled)
    {
        foreach (var renderer in m_renderers)
        {
            renderer.enabled = enabled;
        }
    }
}
