using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class DragAndDropReorder : MonoBehaviour, 
    IBeginDragHandler, 
    IDragHandler,
    IEndDragHandler,
    IMoveHandler {
    /// <summary>
    /// Determines where the items can be dropped
    /// </summary>
    [SerializeField, NotNull, Tooltip("Determines where the items can be dropped")]
    private string m_dropGroup = "Default";
    /// <summary>
    /// Everything under this become draggable
    /// </summary>
    [SerializeField]
    private Transform m_itemRoot;
    /// <summary>
    /// Placeholder used by source
    /// </summary>
    [NotNull, SerializeField]
    private RectTransform m_placeholder;
    /// <summary>
    /// Determines axis orientation
    /// </summary>
    [SerializeField]
    private bool m_isVertical;
    /// <summary>
    /// Placeholder offset when it's placed as first element
    /// </summary>
    [SerializeField, Tooltip("Placeholder offset when it's placed as first element")]
    private float m_placeholderFirstOffset;
    /// <summary>
    /// Placeholder offset when it's placed as last element or the only element
    /// </summary>
    [SerializeField, Tooltip("Placeholder offset when it's placed as last element or the only element")]
    private float m_placeholderLastOffset;
    /// <summary>
    /// Behaviour enabled when dragging
    /// </summary>
    [SerializeField, Tooltip("Behaviour enabled when dragging")]
    private Behaviour m_draggingTrigger;
    /// <summary>
    /// Instead of detecting child hits, detect closest child
    /// </summary>
    [SerializeField, Tooltip("Instead of detecting child hits, detect closest child")]
    private bool m_useClosest;
    /// <summary>
    /// Action, which must be pressed to reorder elements by UI navigation
    /// </summary>
    [SerializeField, Tooltip("Action, which must be pressed to reorder elements by UI navigation")]
    private InputActionReference m_holdReorderAction;

    private Transform m_dropTarget;
    private bool m_dragging;

    /// <summary>
    /// This list is shared by every instance and is refilled on each container lookup.
    /// </summary>
    private static List<DragAndDropReorderContainer> m_tmpContainers = new List<DragAndDropReorderContainer>(4);

    /// <summary>
    /// Drop group is determined by source element, not by drop container
    /// </summary>
    public string DropGroup => m_dropGroup;
    /// <summary>
    /// Where the dragged item will be dropped
    /// </summary>
    public Transform DropTarget => m_dropTarget;
    /// <summary>
    /// Root, used for dragging
    /// </summary>
    public Transform ItemRoot => m_itemRoot != null ? m_itemRoot : transform;
    /// <summary>
    /// Index when item will be dropped
    /// </summary>
    public int DropIndex => m_dropIndex;


    private int m_dropIndex;

    /// <summary>
    /// Ends any drag in progress, so the trigger and placeholder don't stay on when disabled
    /// mid-drag.
    /// </summary>
    private void OnDisable() {
        SetDragging(false);
    }

    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
        SetDragging(true);
        UpdateDropTarget(eventData);
        MovePlaceholder(eventData.position, eventData.enterEventCamera);
    }

    void IDragHandler.OnDrag(PointerEventData eventData) {
        // Note: OnBeginDrag sometimes isn't called (UI Toolkit...)
        // Without this check some things will be stuck in perma-drag
        SetDragging(true);
        
        UpdateDropTarget(eventData);
        MovePlaceholder(eventData.position, eventData.enterEventCamera);
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
        SetDragging(false);
    }

    /// <summary>
    /// Add support for reordering elements using navigation
    /// </summary>
    void IMoveHandler.OnMove(AxisEventData eventData) {
        
        // Cross-axis presses give 0 and return before the event is used, so ordinary navigation
        // still happens.
        var offset = GetMoveOffset(eventData.moveDir, m_isVertical);
        if (offset == 0) {
            return;
        }
        
        // Unity implements any kind of navigation by performing move event
        // on currently selected object, so regardless of what the user presses or moved around,
        // only one object will receive this event
        // We want to give user ability to move selected element in the specified direction
        // We do this by finding drop container, that this object is a part of and calling drop with new index of this item
        
        if (m_holdReorderAction == null || !m_holdReorderAction.action.IsPressed()) {
            return;
        }
        
        // The event is consumed only once a reorder is actually requested.
        eventData.Use();
        
        
        // The lookup starts from the selected object, and its nearest active ancestor container
        // with the same drop group wins.
        var reorderContainer = GetReorderContainer(eventData.selectedObject, m_dropGroup);
        if (reorderContainer != null) {
            // The index can fall outside the children: the first item moved back gives -1, and the
            // last of n items moved forward gives n + 1.
            reorderContainer.InvokeDrop(this, ItemRoot.GetSiblingIndex() + offset);
        }
    }
    
    /// <summary>
    /// Convert move direction to sibling index offset
    /// </summary>
    private static int GetMoveOffset(MoveDirection moveDir, bool isVertical) {
        if (moveDir == MoveDirection.Left) {
            return isVertical ? 0 : -1;
        }
        else if (moveDir == MoveDirection.Right) {
            // Drop indices count the slot before a child, and the moved item still holds its own
            // slot, so stepping forward by one needs +2. Item at 3 → 5, which lands after the item
            // now at 4.
            return isVertical ? 0 : 2;
        }
        else if (moveDir == MoveDirection.Up) {
            return isVertical ? -1 : 0;
        }
        else if (moveDir == MoveDirection.Down) {
            return isVertical ? 2 : 0;
        }
        return 0;
    }

    /// <summary>
    /// Update placeholder position based on pointer position
    /// </summary>
    private void MovePlaceholder(Vector2 cursorPosition, Camera camera) {
        // With no matching container under the pointer, the placeholder is hidden.
        if (m_dropTarget != null) {
            m_dropIndex = GetPlacement(m_dropTarget, cursorPosition, camera);
            SetPlaceholderPosition(m_dropTarget, m_dropIndex);
            
            // Note: move before enabling, so the layout won't jump
            m_placeholder.gameObject.SetActive(true);
        }
        else {
            m_placeholder.gameObject.SetActive(false);
        }
    }

    private void UpdateDropTarget(PointerEventData eventData) {
        m_dropTarget = GetDropContainer(eventData.pointerCurrentRaycast.gameObject, m_dropGroup);
    }

    /// <summary>
    /// Turning on always reapplies the trigger. Turning off acts only if a drag was active, so
    /// repeated end or disable calls are harmless.
    /// </summary>
    private void SetDragging(bool dragging) {
        if (dragging) {
            m_dragging = true;
            if (m_draggingTrigger != null) {
                // Always update state
                m_draggingTrigger.enabled = true;
            }
        }
        else if (m_dragging) {
            m_dragging = false;
            if (m_draggingTrigger != null) {
                m_draggingTrigger.enabled = false;
            }
            
            m_placeholder.gameObject.SetActive(false);
        }
    }

    private static Transform GetDropContainer(GameObject obj, string dropGroup) {
        var container = GetReorderContainer(obj, dropGroup);
        return container != null ? container.DropContainer : null;
    }
    
    private static DragAndDropReorderContainer GetReorderContainer(GameObject obj, string dropGroup) {
        if (obj != null) {
            using (m_tmpContainers.Temporary()) {
                // Only active components are collected, ordered from obj upward, so the nearest
                // container is checked first.
                obj.GetComponentsInParent(false, m_tmpContainers);

                foreach (var container in m_tmpContainers) {
                    if (container.DropGroup == dropGroup) {
                        return container;
                    }
                }
            }
        }

        return null;
    }

    private int GetPlacement(Transform container, Vector2 cursorPosition, Camera camera) {
        var lastVisibleChildIndex = -1;
        
        var choosenChildSiblingIndex = -1;
        var lastSqrDst = float.MaxValue;

        // Only children that are active and have a RectTransform take part.
        for (int i = 0; i < container.childCount; ++i) {
            if (container.GetChild(i) is not RectTransform child || !child.gameObject.activeSelf) {
                // We don't check children without rect transform or inactive ones
                continue;
            }

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(child, cursorPosition, camera, out var localPoint)) {
                // For some reason we failed to convert screen point into local point
                continue;
            }
            
            lastVisibleChildIndex = i;

            if (RectTransformUtility.RectangleContainsScreenPoint(child, cursorPosition, camera)) {
                
                // Yeah that's easy, we just found child that is under the pointer
                return GetChildIndex(container, i, child, localPoint);
            }
            else if (m_useClosest) {
                
                // Sigh, we didn't found the direct hit
                // Because we still need to position it somewhere, we calculate closes child
                // and remember it sibling index
                
                var sqrDst = GetSqrDistance(child, localPoint);
                if (sqrDst < lastSqrDst) {
                    choosenChildSiblingIndex = GetChildIndex(container, i, child, localPoint);
                    lastSqrDst = sqrDst;
                }
            }
        }
        
        // With no hit and no closest child, the index goes right after the last visible child.
        // With no visible children at all it is 0.
        if (choosenChildSiblingIndex < 0) {
            // This means we didn't found any child that is between the pointer
            // or outside of the container
            // Note: We move placeholder before last seen child
            return lastVisibleChildIndex + 1;
        }
        
        return choosenChildSiblingIndex;
    }
    
    /// <summary>
    /// Sometimes hovered child is last child, so when checking first half and pointer is at second half
    /// it becomes last child
    /// </summary>
    private int GetChildIndex(Transform container, int i, RectTransform child, Vector2 localPoint) {
        
        // In the trailing half, the next active sibling is returned rather than i + 1, so inactive
        // children between are skipped. Children 0–4 with the pointer on 2's trailing half and 3
        // inactive → 4.
        if (!IsFirstHalf(child, localPoint, m_isVertical)) {
            for (int j = i + 1; j < container.childCount; ++j) {
                // By going through next siblings we can find out
                // that childX is actually last one
                // Note: order still doesn't matter, because they are at the end
                if (container.GetChild(j).gameObject.activeSelf) {
                    return j;
                }
            }
            
            // Otherwise just assume last position
            return i + 1;
        }
        
        return i;
    }

    private float GetSqrDistance(RectTransform child, Vector2 localPoint) {
        var bounds = child.GetLocalBounds();
        // Limit bounds on Z, so the points won't shoot out
        var min = bounds.min;
        var max = bounds.max;
        // Z is flattened so distance is measured in the rect's plane; the 2D local point has z =
        // 0.
        min.z = 0;
        max.z = 0;
        bounds.SetMinMax(min, max);
        
        return bounds.SqrDistance(localPoint);
    } 

    private bool IsFirstHalf(RectTransform child, Vector2 localPoint, bool vertical) {
        var bounds = child.GetLocalBounds();
        // Vertical measures from the top edge (max.y), so the first half is the top half.
        // InverseLerp clamps to 0..1, so points past an edge still resolve to one side.
        float normalized = vertical 
            ? Mathf.InverseLerp(bounds.max.y, bounds.min.y, localPoint.y) 
            : Mathf.InverseLerp(bounds.min.x, bounds.max.x, localPoint.x);
        return normalized < 0.5f;
    }
    
    private bool TryFindVisibleChildBefore(Transform container, int siblingIndex, out Transform result) {

        for (int i = siblingIndex - 1; i >= 0; --i) {
            var child = container.GetChild(i);
            
            // Check if child wasn't removed
            if (child.gameObject.activeSelf) {
                result = child;
                return true;
            }
        }
        
        result = null;
        return false;
    }

    private void SetPlaceholderPosition(Transform container, int beforeChildIndex) {
        var next = beforeChildIndex < container.childCount ? container.GetChild(beforeChildIndex) : null;
        // Past the end or before an inactive child, the placeholder goes right after the previous
        // visible child. If there is none, its position is left unchanged.
        if (next == null || !next.gameObject.activeSelf) {
            // Means that previous element should be before the placeholder
            if (TryFindVisibleChildBefore(container, beforeChildIndex, out var prev)) {
                // A child without a RectTransform is treated as a zero-size box at its position.
                // Only the layout-axis coordinate is changed; the other keeps the neighbour's
                // value.
                var prevBounds = prev is RectTransform prevRt ? prevRt.GetWorldBounds() : new Bounds(prev.transform.position, Vector3.zero);
                var position = prev.position;
                if (m_isVertical) {
                    // Placed below the previous child's bottom edge, shifted by
                    // m_placeholderFirstOffset.
                    position.y = prevBounds.min.y - m_placeholderFirstOffset;
                }
                else {
                    position.x = prevBounds.max.x + m_placeholderFirstOffset;    
                }
                m_placeholder.position = position;
            }
        }
        else {
            if (beforeChildIndex > 0 && TryFindVisibleChildBefore(container, beforeChildIndex, out var prev)) {
                var prevBounds = prev is RectTransform prevRt ? prevRt.GetWorldBounds() : new Bounds(prev.transform.position, Vector3.zero);
                var nextBounds = next is RectTransform nextRt ? nextRt.GetWorldBounds() : new Bounds(next.transform.position, Vector3.zero);
                var position = next.position;
                if (m_isVertical) {
                    // Midway across the gap between neighbours: previous bottom 100 and next top
                    // 80 give 90.
                    position.y = (prevBounds.min.y + nextBounds.max.y) * 0.5f;
                }
                else {
                    position.x = (prevBounds.max.x + nextBounds.min.x) * 0.5f;    
                }
                m_placeholder.position = position;
            }
            else {
                // Otherwise just move placeholder behind the next sibling
                var nextBounds = next is RectTransform nextRt ? nextRt.GetWorldBounds() : new Bounds(next.transform.position, Vector3.zero);
                var position = next.position;
                if (m_isVertical) {
                    // Placed at the next child's top edge, shifted by m_placeholderLastOffset.
                    position.y = nextBounds.max.y - m_placeholderLastOffset;
                }
                else {
                    position.x = nextBounds.min.x + m_placeholderLastOffset;    
                }
                m_placeholder.position = position;
            }
        }
    }
}
