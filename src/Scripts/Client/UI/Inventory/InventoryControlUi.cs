/*
 * Drives the move-all, restack and optional clear buttons for one inventory tab container, passing
 * the container's active tab and the context user to InventoryUiUtils. Each frame, Update decides
 * whether the buttons can be pressed, using GetInfo and, for move-all, the active tab of the
 * opposite panel. TryGetOtherTab finds that panel only when the context is an InventoryUiContext.
 * MoveAll can also schedule the screen to close shortly after it moves items out of a single
 * inventory.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class InventoryControlUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private UiContext m_context;
    [NotNull]
    [SerializeField]
    private InventoryTabContainerUi m_tabContainer;
    [NotNull]
    [SerializeField]
    private Button         m_moveAll;
    [NotNull]
    [SerializeField]
    private Button         m_restack;
    [SerializeField]
    private Button         m_clear;

    /// <summary>
    /// Starts at -1, and in this class it is only stored and returned through ActiveToolbarSlot.
    /// </summary>
    private int m_activeToolbarSlot = -1;


    public UiContext               Context      => m_context;
    public InventoryTabContainerUi TabContainer => m_tabContainer;
    public InventoryTabUi          Tab          => m_tabContainer.ActiveTab;

    public int ActiveToolbarSlot
    {
        get => m_activeToolbarSlot;
        set => m_activeToolbarSlot = value;
    }


    private void Reset()
    {
        m_tabContainer = GetComponentInParent<InventoryTabContainerUi>(true);
    }

    private void Awake()
    {
        // Replaces any serialized context with the InventoryUiContext above the tab container,
        // searching inactive parents too. If none is found, m_context ends up null.
        m_context = m_tabContainer.GetComponentInParent<InventoryUiContext>(true);

        m_moveAll.onClick.AddListener(MoveAll);
        m_restack.onClick.AddListener(Restack);

        // The clear button is optional, unlike move-all and restack, which are always wired.
        if (m_clear != null)
            m_clear.onClick.AddListener(Clear);
    }

    private void Update()
    {
        GetInfo(Tab, out var hasMoveableItems, out var canRestack);
        // Move-all needs movable items in this tab and an active tab on the other panel, and
        // IsMoveAllAvailable makes the final check on the pair.
        m_moveAll.interactable = hasMoveableItems && TryGetOtherTab(out var other) && InventoryUiUtils.IsMoveAllAvailable(Tab, other);
        m_restack.interactable = hasMoveableItems && canRestack;
    }

    public bool TryGetOtherTab(out InventoryTabUi tab)
    {
        tab = null;

        // Any other UiContext kind has no second panel, so the out tab stays null and false is
        // returned.
        if (!(m_context is InventoryUiContext context))
            return false;

        return context.GetOtherPanel(m_tabContainer).TryGetActiveTab(out tab);
    }

    public void CloseWhenEmpty()
    {
        if (!InventoryUiUtils.IsEmpty(m_tabContainer.ActiveTab))
            return;

        if (m_context.TryGetComponent<UiScreen>(out var screen))
            screen.CloseScreen();
    }

    public void MoveAll()
    {
        if (!TryGetOtherTab(out var other))
            return;

        if (other.InventoryCount > 0)
        { // temporarily dirty hack -- if source has only 1 inventory that fits entirely in the user's inventory, close inventory after it
            // Only the other tab's first inventory slot is used as the move target.
            var slot = other[0];
            var fromInventory = slot.Inventory;

            if (Tab.InventoryCount == 1)
            {
                if (Tab[0].Inventory is Inventory srcInventory)
                {
                    // The close is scheduled only when the target belongs to the context user and
                    // CanAdd accepts every slot of this tab's single inventory.
                    if (fromInventory is Inventory dstInventory && fromInventory.gameObject == m_context.User)
                    {
                        if (dstInventory.CanAdd(srcInventory.Slots, 1))
                        {
                            StartCoroutine(DelayedClose(m_context));
                        }
                    }
                }
            }

            bool toPlayerInventory = fromInventory.gameObject == m_context.User;
            InventoryUiUtils.MoveAll(Tab, slot, toPlayerInventory, m_context.User);
        }
    }

    private static IEnumerator DelayedClose(UiContext context)
    {
        // A realtime wait keeps the delay independent of Time.timeScale. The coroutine is started
        // before InventoryUiUtils.MoveAll runs, so the close follows the move request.
        yield return new WaitForSecondsRealtime(0.1f);
        if (context.TryGetComponent<UiScreen>(out var screen))
            screen.CloseScreen();
    }

    public void Restack()
    {
        InventoryUiUtils.Restack(Tab, m_context.User);
    }

    public void Clear()
    {
        InventoryUiUtils.Clear(Tab, m_context.User);
    }


    public static void GetInfo(InventoryTabUi tab, out bool hasMoveableItems, out bool canRestack)
    {
        canRestack        = false;
        hasMoveableItems  = false;
        // A null tab counts as having no inventories, so both flags stay false.
        var inventoryCount = tab != null ? tab.InventoryCount : 0;
        for (var i = 0; i < inventoryCount; ++i)
        {
            var slot = tab[i];
            // Both flags are ORed over all inventories, so one qualifying inventory is enough. For
            // example, two inventories where only the second supports IInventoryRestack give
            // canRestack true.
            hasMoveableItems = hasMoveableItems || InventoryUiUtils.HasMoveableItems(slot);
            canRestack       = canRestack       || slot.Inventory.TryCast(out IInventoryRestack _);
        }
    }
}
