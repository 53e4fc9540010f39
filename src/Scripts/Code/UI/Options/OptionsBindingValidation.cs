/*
 * Editor validation that each action in the bound groups has the expected number of bindings in
 * the rebind scheme's binding group. Validate walks every action of every group. Non-button
 * actions are checked per composite part when the group item uses composites; the others are
 * checked by counting plain bindings. Errors from all actions are summed into one result.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;

public class OptionsBindingValidation : MonoBehaviour {
    [NotNull, SerializeField] OptionsRebindUi m_rebindUi = default;
    [NotNull, SerializeField] OptionsBindingUi m_bindingUi = default;
    [NotNull, SerializeField] OptionsBindingGroupItemUi m_bindingGroupItemUi = default;

    /// <summary>
    /// Expected number of bindings per action, or per composite part name.
    /// </summary>
    [SerializeField] int m_bindingCount = 2;

    void Reset() {
        TryGetComponent(out m_rebindUi);
        TryGetComponent(out m_bindingUi);
    }

    [Validate, UsedImplicitly]
    ValidationErrors Validate() {
        // There is nothing to check until both references are set.
        if (m_rebindUi == null || m_bindingUi == null) {
            return ValidationErrors.None;
        }
        
        ValidationErrors errors = ValidationErrors.None;
        InputBinding mask = InputBinding.MaskByGroup(m_rebindUi.Scheme.BindingGroup);
        foreach (InputGroupDefinition group in m_bindingUi.Groups) {
            foreach (InputActionDefinition definition in group.Actions) {
                if (m_bindingGroupItemUi.UseComposites && definition.Action.type != InputActionType.Button) {
                    errors += ValidateCompositeBindings(definition.Action, mask, m_bindingCount);
                }
                else {
                    errors += ValidateBindings(definition.Action, mask, m_bindingCount);
                }
            }
        }

        return errors;
    }

    static ValidationErrors ValidateBindings(InputAction action, InputBinding mask, int bindingCount) {
        int count = 0;
        foreach (InputBinding binding in action.bindings) {
            // Composite heads and their parts are not counted here; only direct bindings in the
            // scheme's group are.
            if (mask.Matches(binding) && !binding.isComposite && !binding.isPartOfComposite) {
                count++;
            }
        }

        if (count != bindingCount) {
            // When ValidateAttribute's apply flag is set, one empty binding in the mask's groups
            // is appended, and the error is still reported.
            if (ValidateAttribute.ApplyFix) {
                action.AddBinding(string.Empty, groups: mask.groups);
            }
            return ValidationErrors.Create($"Action {action.name} does have {count} binding(s), it should have {bindingCount}", true);
        }

        return ValidationErrors.None;
    }
    
    
    static ValidationErrors ValidateCompositeBindings(InputAction action, InputBinding bindingMask, int bindingCount) {
        // Bit i set means binding i is a composite part in the scheme's group.
        ulong mask = 0;
        for (int i = 0; i < action.bindings.Count; ++i) {
            InputBinding binding = action.bindings[i];
            if (bindingMask.Matches(binding) && binding.isPartOfComposite) {
                mask |= 1UL << i;
            }
        }

        ValidationErrors errors = ValidationErrors.None;
        
        for (int i = 0; i < action.bindings.Count; ++i) {
            ulong bindingMask2 = 1UL << i;
            if ((mask & bindingMask2) != 0) {
                InputBinding binding = action.bindings[i];
                // Counts later parts with the same name and clears their bits, so each part name
                // is reported once. Example: two WASD composites have parts up, down, left, right
                // at 1–4 and 6–9. At i=1, "up" at 6 is found, so count is 1+1=2, and bit 6 is
                // cleared so i=6 is skipped.
                int count = GetCompositeCount(action.bindings, binding.name, i + 1, ref mask) + 1;
                if (count != bindingCount) {
                    errors += $"Action {action.name}-{binding.name} does have {count} binding(s), it should have {bindingCount}";
                }
            }
        }

        return errors;
    }
    
    static int GetCompositeCount(ReadOnlyArray<InputBinding> bindings, string compositeName, int startIndex, ref ulong mask) {
        int count = 0;
        for (int i = startIndex; i < bindings.Count; ++i) {
            ulong bindingMask = 1UL << i;
            if ((mask & bindingMask) != 0) {
                InputBinding binding = bindings[i];
                // Part names are compared ignoring case.
                if (binding.name.Equals(compositeName, StringComparison.OrdinalIgnoreCase)) {
                    count++;
                    mask &= ~bindingMask;
                }
            }
        }

        return count;
    }
}
