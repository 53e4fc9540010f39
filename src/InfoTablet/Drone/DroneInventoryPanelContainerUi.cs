/*
 * Inventory tab that shows the inventory of the drone in the current UI context and can dispatch
 * that drone. The list is rebuilt on enable and again every frame from whatever Inventory the
 * context holds, and it is cleared when there is none.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using Unity.Collections;

public class DroneInventoryPanelContainerUi : InventoryTabUi
{
    [SerializeField, NotNull] private UiContext m_context;
    [SerializeField] private ItemCollection<InventorySlotsBase> m_inventories;

    private InventoryUiData m_uiData;
    private Inventory m_inventory;
    public override InventoryTabKind TabKind => InventoryTabKind.Drone;
    /// <summary>
    /// The tab counts as available only when the context carries InventoryUiData.
    /// </summary>
    public override bool IsAvailable => m_context.Context.TryCacheComponentSafe<InventoryUiData>(ref m_uiData);
    public override int InventoryCount => m_inventories.Storage.Elements.Count;
    public override IInventoryView this[int inventoryIndex] => m_inventories.Storage.Elements.At(inventoryIndex, null) as IInventoryView;

    /// <summary>
    /// The indexer casts elements with as, so a template that is not an IInventoryView would make
    /// every element null.
    /// </summary>
    [Validate("Inventory template must be castable to IInventoryView")] public bool ValidateInventoryTemplateType => m_inventories.Template is IInventoryView;

    private void OnEnable()
    {
        RefreshInventories();
    }

    private void Update()
    {
        RefreshInventories();
    }

    public void CallDrone()
    {
        // Does nothing when the context has no DeliveryDroneCall.
        if (m_context.Context.TryGetComponent<DeliveryDroneCall>(out var call))
        {
            call.DispatchDrone();
        }
    }

    private void RefreshInventories()
    {
        if (m_context.Context.TryCacheComponentSafe<Inventory>(ref m_inventory))
        {
            // The list is cleared and refilled inside one updater scope, and disposing it applies
            // the change.
            using (var updater = m_inventories.Clear())
            {
                m_inventories.Add(m_inventory);
            }
        }
        else
        {
            m_inventories.Clear().Dispose();
        }
    }
}
