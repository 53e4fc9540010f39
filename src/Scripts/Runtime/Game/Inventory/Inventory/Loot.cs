/*
 * On the server, fills an Inventory from a LootDefinition once, optionally clearing it first, with
 * the set count and the amounts scaled by multipliers. PostLoad marks the loot as spawned, so if
 * it runs before Start, no loot is added on top of the loaded contents.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Loot : MonoBehaviour, IPersistentBehaviourPostLoad
{
    [NotNull] [SerializeField] private Inventory m_output;
    [NotNull] [SerializeField] private LootDefinition m_definition;
    [SerializeField] private bool m_clearOutput;
    
    [SerializeField] private float m_amountMultiplier = 1f;
    [SerializeField] private float m_setCountMultiplier = 1f;

    private bool m_spawned;
    
    private void Start()
    {
        if (!m_spawned && NetworkServer.active)
        {
            SpawnLoot();
            m_spawned = true;
        }
    }

    /// <summary>
    /// Unlike Start, this ignores m_spawned and the server check.
    /// </summary>
    public void SpawnLoot()
    {
        if (m_clearOutput)
        {
            m_output.Clear();
        }
        
        m_definition.SpawnLoot(m_output, m_setCountMultiplier, m_amountMultiplier);
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        m_spawned = true;
    }
}
