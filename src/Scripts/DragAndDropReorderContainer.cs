using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragAndDropReorderContainer : MonoBehaviour, IDropHandler {
    /// <summary>
    /// Determines what items can be dropped here
    /// </summary>
    [SerializeField, NotNull, Tooltip("Determines what items can be dropped here")]
    private string m_dropGroup = "Default";
    /// <summary>
    /// Drop container, when empty, uses self
    /// </summary>
    [SerializeField, Tooltip("Drop container, when empty, uses self")]
    private Transform m_container;
    
    [SerializeField]
    private UnityEvent<DropEventData> m_dropEvent;

    /// <summary>
    /// Drop container passed to event data
    /// </summary>
    public Transform DropContainer => m_container != null ? m_container : transform;
    /// <summary>
    /// Drop group used for filtering drops
    /// </summary>
    public string DropGroup => m_dropGroup;


    /// <summary>
    /// Invokes drop event manually
    /// </summary>
    public void InvokeDrop(DragAndDropReorder drag, int targetIndex) {
        DropEventData data;
        data.Item = drag.ItemRoot;
        data.TargetContainer = DropContainer;
        data.TargetIndex = targetIndex;
        m_dropEvent.Invoke(data);
    }
    
    void IDropHandler.OnDrop(PointerEventData eventData) {
        if (eventData.pointerDrag.TryGetComponentSafe(out DragAndDropReorder drag) && drag.DropGroup == m_dropGroup) {
            var itemSiblingIndex = drag.ItemRoot.GetSiblingIndex();
            var dropSiblingIndex = drag.DropIndex;
            
            // If the container is the same, the filter out
            // immediate moves to the same sibling index
            if (drag.ItemRoot.parent == transform) {
                if (dropSiblingIndex == itemSiblingIndex || dropSiblingIndex == itemSiblingIndex + 1) {
                    // Not actually the move because the item stays at the same place
                    return;
                }
            }
            
            InvokeDrop(drag, dropSiblingIndex);
        }
    }
}
