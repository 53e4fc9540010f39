/*
 * Builds the rows of one input group's binding list. SetData takes the rebind UI's mask and clears
 * the row collection. Button actions, or any action when composites are off, get one row holding
 * up to four standalone bindings. Other actions get one row per composite part name, matched
 * case-insensitively through the reused m_groups scratch grouping. Empty slots hold 255.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public class OptionsBindingGroupItemUi : ItemElement<InputGroupDefinition> {
    [SerializeField] ItemCollection<OptionsBindingData> m_actions = default;
    [NotNull, SerializeField] OptionsRebindUi m_ui = default;
    [SerializeField] bool m_useComposites = true;
    [NotNull, SerializeField] TextMeshProUGUI m_groupTitle = default;

    Grouping<string, int> m_groups = new(16, 5, StringComparer.OrdinalIgnoreCase);
    
    public bool UseComposites => m_useComposites;
    
    public override void SetData(in InputGroupDefinition data) {
        InputBinding mask = m_ui.Mask;
        
        m_groupTitle.text = data.Title;
        
        using ItemCollectionStorage.Token token = m_actions.Clear();
        foreach (InputActionDefinition action in data.Actions) {
            if (action.Action.type == InputActionType.Button || !m_useComposites) {
                OptionsBindingData item = default;
                item.Action = action;
                // The index is shared across the four calls, so each search resumes after the last
                // match: with bindings [composite, part, key, key], the slots become 2, 3, 255,
                // 255.
                int index = 0;
                for (int i = 0; i < 4; ++i) {
                    item[i] = GetBindingIndex(action.Action.bindings, mask, ref index);
                }

                m_actions.Add(item);
            }
            else {
                ReadOnlyArray<InputBinding> bindings = action.Action.bindings;
                m_groups.Clear();
                
                for (int i = 0; i < bindings.Count; ++i) {
                    InputBinding binding = bindings[i];
                    // Parts with an empty name or outside the mask are left out of every row.
                    if (binding.isPartOfComposite && binding.name != string.Empty && mask.Matches(binding)) {
                        m_groups.Add(binding.name, i);
                    }
                }

                foreach (Group<string, int> group in m_groups.Groups) {
                    OptionsBindingData item = default;
                    item.Action = action;
                    item.CompositeName = group.Key;
                    // Only the first four indices of a part fit: a part with two bindings at 1 and
                    // 3 yields 1, 3, 255, 255.
                    int count = Math.Min(4, group.Count);
                    for (int i = 0; i < 4; ++i) {
                        item[i] = i < count ? (byte)group[i] : (byte)255;
                    }
                    
                    m_actions.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Advances bindingIndex past composite heads, their parts and masked-out bindings. It returns
    /// the first standalone match and leaves bindingIndex just past it, or returns 255 once the
    /// bindings run out.
    /// </summary>
    static byte GetBindingIndex(ReadOnlyArray<InputBinding> bindings, InputBinding mask, ref int bindingIndex) {
        while (bindingIndex < bindings.Count) {
            InputBinding binding = bindings[bindingIndex++];
            if (!binding.isComposite && !binding.isPartOfComposite && mask.Matches(binding)) {
                return (byte)(bindingIndex - 1);
            }
        }

        return 255;
    }
}
