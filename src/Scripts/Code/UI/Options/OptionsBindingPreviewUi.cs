/*
 * Shows a mask sprite for the binding slot under the pointer, or, if none, for the selected slot.
 * OptionsBindingHighlightUi reports enter, exit, select and deselect. Each call updates the
 * tracked slot and redraws at once, and Update also redraws every frame.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class OptionsBindingPreviewUi : MonoBehaviour {
    public struct Element {
        public OptionsBindingItemUi ItemUi;
        public int Index;
    }
    
    [NotNull, SerializeField] Image m_mask = default;

    Element m_selected = default;
    Element m_highlighted = default;
    
    void Update() => UpdateMask();

    void UpdateMask() {
        // Hover wins over selection; an element with a null ItemUi means nothing is tracked.
        Element element = m_highlighted.ItemUi != null ? m_highlighted : m_selected;
        if (element.ItemUi != null && element.ItemUi.Data.TryGetBinding(element.Index, out InputBinding binding) &&
            GlobalConfig<InputBindingFormatter>.Value.TryGetDescription(in binding, out InputBindingDefinition definition, out InputBindingDescription description, out InputBindingDefinitionCollection.DeviceType _)) {
            // The description's mask is used only when the definition has a base image; otherwise
            // the mask is hidden.
            m_mask.sprite = definition.Image != null ? description.MaskImage : null;
        }
        else {
            m_mask.sprite = null;
        }

        m_mask.enabled = m_mask.sprite != null;
    }

    public void OnPointerEnter(OptionsBindingItemUi itemUi, int bindingIndex) {
        m_highlighted.ItemUi = itemUi;
        m_highlighted.Index = bindingIndex;
        UpdateMask();
    }

    public void OnPointerExit(OptionsBindingItemUi itemUi, int bindingIndex) {
        // Clears only if the exiting slot is still the highlighted one. For example, after
        // entering slot B, a late exit from slot A leaves B highlighted.
        if (m_highlighted.ItemUi == itemUi && m_highlighted.Index == bindingIndex) {
            m_highlighted = default;
            UpdateMask();
        }
    }

    public void OnSelect(OptionsBindingItemUi itemUi, int bindingIndex) {
        m_selected.ItemUi = itemUi;
        m_selected.Index = bindingIndex;
        UpdateMask();
    }
    
    public void OnDeselect(OptionsBindingItemUi itemUi, int bindingIndex) {
        if (m_selected.ItemUi == itemUi && m_selected.Index == bindingIndex) {
            m_selected = default;
            UpdateMask();
        }
    }
}
