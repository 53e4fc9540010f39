/*
 * Shows one input action's row in the bindings list: the action or composite-part name, and one
 * text per binding slot. These are refreshed every frame from the OptionsBindingData that the list
 * sets. Rebind and Unbind map a slot index to the action's binding index and hand the work to the
 * shared OptionsRebindUi.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class OptionsBindingItemUi : ItemElement<OptionsBindingData> {
    [Serializable]
    public struct Element {
        [NotNull] public TextMeshProUGUI Text;
        [NotNull] public Selectable Button;
        /// <summary>
        /// Last binding shown in this slot. It is not serialized; it only lets unchanged text skip
        /// re-formatting.
        /// </summary>
        [NonSerialized] public InputBinding Binding;
    }

    [NotNull, SerializeField] OptionsRebindUi m_ui = default;
    [NotNull, SerializeField] TextMeshProUGUI m_actionName = default;
    [SerializeField] Element[] m_elements = EmptyArray<Element>.Value;

    OptionsBindingData m_data = default;

    public OptionsRebindUi RebindUi => m_ui;
    
    [ShowInInspector]
    public OptionsBindingData Data => m_data;

    void Update() => UpdateData();

    public override void SetData(in OptionsBindingData data) {
        m_data = data;
    }

    /// <summary>
    /// Does nothing when the slot index has no binding index in the data.
    /// </summary>
    public void Unbind(int index) {
        if (Data.TryGetBindingIndex(index, out int bindingIndex)) {
            m_ui.Unbind(Data.Action.Action, bindingIndex);
        }
    }

    public void Rebind(int index) {
        if (Data.TryGetBindingIndex(index, out int bindingIndex)) {
            m_ui.Rebind(Data.Action.Action, bindingIndex);
        }
    }

    void UpdateData() {
        if (Data.Action.TryGetCompositePart(Data.CompositeName, out string part, out _)) {
            m_actionName.text = part;
        }
        else {
            m_actionName.text = Data.Action.Name;    
        }
        
        for (int i = 0; i < m_elements.Length; ++i) { 
            ref Element item = ref m_elements[i];
            if (!Data.TryGetBinding(i, out InputBinding binding)) {
                item.Text.SetTextValue(string.Empty);
                continue;
            }

            // The text is reformatted only when the binding in this slot differs from the cached
            // one.
            if (item.Binding != binding) {
                item.Binding = binding;
                item.Text.SetTextValue(new InputBindingSubformat(binding));
            }
        }
    }
}
