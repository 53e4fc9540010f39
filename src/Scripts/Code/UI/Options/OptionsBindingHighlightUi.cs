/*
 * Relays hover and selection events from one binding slot to the shared OptionsBindingPreviewUi.
 * Each event carries the slot's OptionsBindingItemUi and binding index, so the preview can tell
 * which slot entered or left.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

public class OptionsBindingHighlightUi : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
    [NotNull, SerializeField] OptionsBindingPreviewUi m_previewUi = default;
    [NotNull, SerializeField] OptionsBindingItemUi m_itemUi = default;
    [SerializeField] int m_bindingIndex = default;

    /// <summary>
    /// Editor reset: finds the preview on a parent object and the item on this same object.
    /// </summary>
    void Reset() {
        m_previewUi = GetComponentInParent<OptionsBindingPreviewUi>();
        TryGetComponent(out m_itemUi);
    }

    public void OnPointerEnter(PointerEventData eventData) => m_previewUi.OnPointerEnter(m_itemUi, m_bindingIndex);
    public void OnPointerExit(PointerEventData eventData) => m_previewUi.OnPointerExit(m_itemUi, m_bindingIndex);
    public void OnSelect(BaseEventData eventData) => m_previewUi.OnSelect(m_itemUi, m_bindingIndex);
    public void OnDeselect(BaseEventData eventData) => m_previewUi.OnDeselect(m_itemUi, m_bindingIndex);
}
