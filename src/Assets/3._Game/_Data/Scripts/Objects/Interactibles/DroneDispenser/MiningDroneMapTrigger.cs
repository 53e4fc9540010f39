/*
 * Every frame, enables the listed behaviours while the map UI reports mining drones, and disables
 * them otherwise.
 */
using JetBrains.Annotations;
using UnityEngine;

public class MiningDroneMapTrigger : MonoBehaviour
{
    [SerializeField, NotNull] private HelperDroneMapUi m_mapUi;
    [SerializeField, NotNull] private Behaviour[] m_targets = EmptyArray<Behaviour>.Value;

    private void Update()
    {
        // Read once per frame, so every target gets the same value.
        bool hasMiningDrones = m_mapUi.HasMiningDrones;
        foreach (Behaviour target in m_targets)
        {
            target.enabled = hasMiningDrones;
        }
    }
}
