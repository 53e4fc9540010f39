using System;
using UnityEngine;
using UnityEngine.Networking;

public class TriggerKnownItem : MonoBehaviour
{
    [NotNull, Tooltip("Items added into known items when player enters trigger")] [SerializeField]
    private ItemDefinition[] m_items = EmptyArray<ItemDefinition>.Value;
    [SerializeField] private LayerMask m_playerLayers = Layers.MaskAgent;

    #region Validation

    [Validate("Collider component with 'isTrigger' flag is required")]
    protected bool ValidateHasTrigger => Array.Exists(GetComponents<Collider>(), s => s.isTrigger);

    #endregion

    private void OnTriggerEnter(Collider other)
    {
        // Server: because item tracking is working only on server, clients surely won't recognize any item, it's not possible to know what client knows
        if (NetworkServer.active && m_playerLayers.Contains(other.gameObject.layer) &&
            other.gameObject.TryGetComponent<Player>(out var player))
        {
            ItemMemory.Instance.AddKnownItems(m_items);
        }
    }
}
