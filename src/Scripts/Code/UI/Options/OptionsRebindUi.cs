/*
 * Runs interactive rebinding and unbinding for the actions of one input scheme, then stores the
 * resulting overrides in Options. A single RebindingOperation is created on first use and
 * reconfigured for each Rebind. It ends through OnRebindEnd on completion or cancel, and OnDisable
 * cancels and disposes any operation still held.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class OptionsRebindUi : MonoBehaviour {
    [NotNull, SerializeField] InputSchemeReference m_scheme = default;
    [NotNull, SerializeField] GameObject m_bindingInProgress = default;

    InputBinding m_mask = default;
    InputActionRebindingExtensions.RebindingOperation m_rebind = default;

    public InputSchemeReference Scheme => m_scheme;
    
    public InputBinding Mask => m_mask;

    void OnEnable() {
        // Mask that limits rebinding to the scheme's binding group; it is built on enable.
        m_mask = InputBinding.MaskByGroups(m_scheme.BindingGroup);
    }

    void OnDisable() {
        if (m_rebind != null) {
            m_rebind.Cancel();
            m_rebind.Dispose();
            m_rebind = null;
        }
    }

    public void Rebind(InputAction action, int bindingIndex) {
        m_bindingInProgress.gameObject.SetActive(true);
        // The action stays disabled while the rebind runs and is re-enabled in OnRebindEnd.
        action.Disable();
                
        SetupRebind(action, bindingIndex);
        m_rebind.Start();
    }

    public void Unbind(InputAction action, int bindingIndex) {
        // Unbinding is an override with an empty path; all overrides are then exported to Options.
        action.ApplyBindingOverride(bindingIndex, string.Empty);
        Options.Instance.InputBindings = m_scheme.Asset.ExportOverrides().ToArray();
    }

    /// <summary>
    /// Shared by cancel and complete, so either way the indicator is hidden, the action is enabled
    /// and the overrides are saved.
    /// </summary>
    void OnRebindEnd(InputActionRebindingExtensions.RebindingOperation obj) {
        m_bindingInProgress.gameObject.SetActive(false);
        obj.action.Enable();
        Options.Instance.InputBindings = m_scheme.Asset.ExportOverrides().ToArray();
    }

    void SetupRebind(InputAction action, int bindingIndex) {
        if (m_rebind == null) {
            (m_rebind = new InputActionRebindingExtensions.RebindingOperation())
                .OnCancel(OnRebindEnd)
                .OnComplete(OnRebindEnd);
        }
        else {
            m_rebind.Reset();
        }

        // After a first match, the operation waits 0.05 s for a better one. Pointer and touch
        // motion, click count and Print Screen are ignored, and Escape cancels. Matched input is
        // not passed on to actions, and only bindings in the scheme's group change.
        m_rebind
            .WithAction(action)
            .WithTargetBinding(bindingIndex)
            .OnMatchWaitForAnother(0.05f)
            .WithControlsExcluding("<Pointer>/delta")
            .WithControlsExcluding("<Pointer>/position")
            .WithControlsExcluding("<Touchscreen>/touch*/position")
            .WithControlsExcluding("<Touchscreen>/touch*/delta")
            .WithControlsExcluding("<Mouse>/clickCount")
            .WithControlsExcluding("<Keyboard>/printScreen")
            .WithMatchingEventsBeingSuppressed(true)
            .WithCancelingThrough("<Keyboard>/escape")
            .WithBindingMask(m_mask);
        
        // Buttons and composite parts accept any control type here; OnMatchFilterButton then
        // narrows the candidates to buttons or clamped axes.
        if (action.expectedControlType.Equals("Button", System.StringComparison.OrdinalIgnoreCase) ||
            action.TryGetBinding(bindingIndex, out InputBinding binding) && binding.isPartOfComposite) {
            m_rebind
                .WithExpectedControlType(string.Empty)
                .OnPotentialMatch(OnMatchFilterButton);
        }
        else {
            m_rebind.OnPotentialMatch(OnMatchFilter);
        }
    }

    static void OnMatchFilter(InputActionRebindingExtensions.RebindingOperation obj) {
        foreach (InputControl candidate in obj.candidates) {
            // Any candidate with the Menu usage cancels the whole rebind.
            if (candidate.HasUsage("Menu")) {
                obj.Cancel();
            }
        }
    }
    
    static void OnMatchFilterButton(InputActionRebindingExtensions.RebindingOperation obj) {
        OnMatchFilter(obj);
        
        // Walks backward so that removing a candidate does not shift the ones not yet visited.
        for (int i = obj.candidates.Count - 1; i >= 0; --i) {
            InputControl candidate = obj.candidates[i];
            if (!CanBindToButton(candidate)) {
                obj.RemoveCandidate(candidate);
            }
        }
    }
    
    static bool CanBindToButton(InputControl candidate) {
        if (candidate is ButtonControl) {
            return true;
        }
        
        if (candidate is AxisControl { clamp: not AxisControl.Clamp.None }) {
            return true;
        }

        return false;
    }
}
