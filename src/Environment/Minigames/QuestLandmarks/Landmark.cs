/*
 * Landmark is a PatrolPath that also marks a landmark as a quest landmark and holds its agent
 * group size modifier, its spawn points and an agent count range. Read-only properties expose
 * these values, and the object needs a SceneObjectIdentifier.
 */
using UnityEngine;

[RequireComponent(typeof(SceneObjectIdentifier))]
public class Landmark : PatrolPath
{
    [SerializeField, Tooltip("Quest landmarks are important landmarks like Lava Source")] 
    private bool m_isQuest = false;

    [SerializeField, Tooltip("Size modifier of the agent group")]
    private float m_groupSizeModifier = 1f;
    [NotNull, SerializeField] private Transform[] m_spawnPoints = EmptyArray<Transform>.Value;
    public int AgentMinCount = 4;
    public int AgentMaxCount = 6;

    public bool IsQuest => m_isQuest;
    public float GroupSizeModifier => m_groupSizeModifier;

    public ArrayReader<Transform> SpawnPoints => m_spawnPoints;
}
