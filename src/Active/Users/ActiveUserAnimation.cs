/*
 * Drives a user's animator while that user occupies a slot of an ActiveUserSlots on the object it
 * is using. Slot changes arrive through OnUseObjectChanged and, in play mode, through Update
 * polling the user's index each frame; both go through SetSlot, which tears down the old slot's
 * animation state before setting up the new one. Entering from no slot deactivates the listed
 * components and records the pose relative to the slot, and leaving to no slot restores both.
 * While a slot is held, OnAnimatorMove pins the character, backpack and camera to the slot
 * transforms, and OnAnimatorIK drives the limbs on the slot's layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using AvatarIKGoal = UnityEngine.AvatarIKGoal;
using Avatar = UnityEngine.Avatar;
using AnimatorControllerParameterType = UnityEngine.AnimatorControllerParameterType;

[ExecuteInEditMode]
public class ActiveUserAnimation : MonoBehaviour, IPersistentBehaviourLateLoad<DataActiveUserAnimation>, IPersistentSaveCondition {

    /// <summary>
    /// Deactivated while the user holds a slot; their earlier active states are kept by index in
    /// m_componentState.
    /// </summary>
    [SerializeField, NotNull] Component[] m_inactiveComponents = EmptyArray<Component>.Value;
    [SerializeField, NotNull] User m_user;
    [SerializeField, NotNull] GameObjectEvents m_userEvents;
    [SerializeField, NotNull] Health m_health;
    [SerializeField] Transform m_backpack;
    [FormerlySerializedAs("m_localCamera"), SerializeField] Transform m_thirdPersonCamera;
    [SerializeField, NotNull] Animator m_animator;

    ActiveUserSlots m_slots;
    /// <summary>
    /// -1 means no slot; SetSlot keeps m_slots, m_slotIndex and m_slot in step with each other.
    /// </summary>
    int m_slotIndex = -1;
    ActiveUserSlots.UserSlot m_slot;
    /// <summary>
    /// Character pose relative to the slot transform, taken on entry so RestorePose can place the
    /// character relative to wherever the slot is on exit; saved and loaded through persistence.
    /// </summary>
    QTransform m_relativeOriginalPose;
    QTransform m_originalThirdPersonCamera;
    BitField64 m_componentState;
    /// <summary>
    /// Bits for the animator layers the current slot raised; RestoreLayers zeroes only these, and
    /// OnAnimatorIK applies IK only on them.
    /// </summary>
    BitField64 m_layerMask;
    AnimatorOverrideController m_overrideController;
    RuntimeAnimatorController m_originalController;
    List<KeyValuePair<AnimationClip, AnimationClip>> m_overrides = new List<KeyValuePair<AnimationClip, AnimationClip>>(4);
    /// <summary>
    /// Parameter hash, type and the value it had before ApplyParameters overwrote it, so
    /// RestoreParameters can write it back.
    /// </summary>
    List<(int index, AnimatorControllerParameterType type, float value)> m_parameterState = new List<(int index, AnimatorControllerParameterType type, float value)>(4);
    List<Behaviour> m_backpackConstraints = new List<Behaviour>();
    EventInstance<UserAnimationSlotChangedEvent> m_userAnimationSlotChangedEvent;

    [Display] public int SlotIndex => m_slotIndex;
    [Display] IDictionary<Component, bool> ComponentStates => Enumerable.Range(0, m_inactiveComponents.Length).ToDictionaryOverwrite(i => m_inactiveComponents[i], i => m_componentState[i]);

    [EditorField(ButtonFlags.EditMode|ButtonFlags.AnyMode)]
    ActiveUserSlots EditorPreview {
        get => m_slots;
        set => m_slots = value;
    }

    [Slider(0, 8)]
    int EditorPreviewSlot {
        get => m_slotIndex;
        set => m_slotIndex = value;
    }

    void Reset() {
        TryGetComponent(out m_user);
        TryGetComponent(out m_health);
        TryGetComponent(out m_animator);
    }

    /// <summary>
    /// The override controller wraps the animator's starting controller and is reused for every
    /// slot; the backpack list keeps only IConstraint behaviours, so SetBackpackConstraints toggles
    /// just those.
    /// </summary>
    void Awake() {
        m_overrideController = new AnimatorOverrideController(m_animator.runtimeAnimatorController);
        m_user.UseObjectChanged += OnUseObjectChanged;
        // Without a use object there is no slot to animate; OnUseObjectChanged enables the
        // component again.
        if (m_user.UseObject.IsNull) enabled = false;
        m_userAnimationSlotChangedEvent.Init(m_userEvents);
        if (m_backpack != null) {
            m_backpack.GetComponents(m_backpackConstraints);
            m_backpackConstraints.RemoveAll(s => !(s is IConstraint));
        }
    }

    void OnDestroy() {
        m_user.UseObjectChanged -= OnUseObjectChanged;
    }

    void OnEnable() {
        // OnUseObjectChanged assigns m_slots through SetSlot before setting enabled, so this only
        // trips when the component is enabled some other way in play mode.
        if (Application.isPlaying && m_slots == null) {
            Debug.LogError("ActiveUserAnimation component enabled with no slot assigned, disabling");
            enabled = false;
        }
    }

    void OnDisable() {
        // Leaving the slot restores components, pose, camera and animator state.
        SetSlot(null, -1);
    }

    /// <summary>
    /// Because this callback is defined, the Animator leaves root motion to it, so the character
    /// follows the slot transform rather than the animation's root motion.
    /// </summary>
    void OnAnimatorMove() {
        if (m_slot.Transform != null)
            transform.SetPositionAndRotation(m_slot.Transform.position, m_slot.Transform.rotation);
        if (m_slot.Backpack != null && m_backpack != null)
            m_backpack.SetPositionAndRotation(m_slot.Backpack.position, m_slot.Backpack.rotation);
        if (m_slot.Camera != null && m_thirdPersonCamera != null)
            m_thirdPersonCamera.SetPositionAndRotation(m_slot.Camera.position, m_slot.Camera.rotation);
    }

    void OnAnimatorIK(int layerIndex) {
        // Only layers raised by the slot get IK, and each goal and hint is set at full weight.
        if (m_layerMask[layerIndex]) {
            m_animator.SetLookAtIK(m_slot.LookAt, 1, m_slot.LookAtWeights);
            m_animator.SetIK(AvatarIKGoal.LeftHand, m_slot.LeftHandTarget, 1, 1);
            m_animator.SetIK(AvatarIKGoal.RightHand, m_slot.RightHandTarget, 1, 1);
            m_animator.SetIK(AvatarIKHint.LeftElbow, m_slot.LeftHandHint, 1);
            m_animator.SetIK(AvatarIKHint.RightElbow, m_slot.RightHandHint, 1);
            m_animator.SetIK(AvatarIKGoal.LeftFoot, m_slot.LeftLegTarget, 1, 1);
            m_animator.SetIK(AvatarIKGoal.RightFoot, m_slot.RightLegTarget, 1, 1);
            m_animator.SetIK(AvatarIKHint.LeftKnee, m_slot.LeftLegHint, 1);
            m_animator.SetIK(AvatarIKHint.RightKnee, m_slot.RightLegHint, 1);
        }
    }

    void Update() {
        // Update also runs in edit mode because of ExecuteInEditMode; polling the index moves this
        // user to the matching slot when the users list shifts, and SetSlot returns early when
        // nothing changed.
        if (Application.isPlaying) {
            int slotIndex = m_user.UseObject.Value.GetIndex(((Component) m_user).gameObject);
            SetSlot(m_slots, slotIndex);
        }
    }

    void OnUseObjectChanged(ActiveUsers previous, ActiveUsers current) {
        // The slots component must exist, be enabled and hold at least one slot; otherwise the
        // user leaves any slot and the component turns off.
        if (current.TryGetComponentSafe(out ActiveUserSlots slot) && slot.enabled != false && slot.Slots.Count > 0) {
            SetSlot(slot, current.GetIndex(((Component) m_user).gameObject));
            enabled = true;
        } else {
            SetSlot(null, -1);
            enabled = false;
        }
    }

    void SetSlot(ActiveUserSlots newSlots, int slotIndex) {
        // No slots, or an index past the last slot, both become -1.
        if (newSlots == null || slotIndex >= newSlots.Slots.Count) slotIndex = -1;
        if (m_slots == newSlots && m_slotIndex == slotIndex) return;
        // True only when entering or leaving the slotted state. Example: slot 0 to slot 2 gives
        // false, so only the animation state is swapped; -1 to 0 gives true, so components are
        // deactivated and the relative pose is captured.
        bool changed = m_slotIndex == -1 || slotIndex == -1;

        if (m_slotIndex != -1) {
            DeactivateAnimation();
            if (changed) {
                RestoreComponents();
                RestorePose();
            }

            // Only the local player's third-person camera is touched; its local transform, saved
            // on entry, is put back here.
            if (m_slot.Camera != null && Player.Local == gameObject) {
                m_thirdPersonCamera.gameObject.SetActive(false);
                m_originalThirdPersonCamera.AssignToLocal(m_thirdPersonCamera);
            }

            m_slot = default;
        }

        m_slots = newSlots;
        m_slotIndex = slotIndex;

        if (m_slotIndex != -1) {
            m_slot = m_slots.Slots[m_slotIndex];
            if (changed) {
                ApplyComponents();
                // Captured only when no PersistentContext is current; otherwise the value already
                // held, such as one set by LateLoad, is kept.
                if (PersistentContext.Current == null) {
                    m_relativeOriginalPose = QTransform.CalculateLocalTransform(transform, m_slot.Transform);
                }
            }

            if (m_slot.Camera != null && Player.Local == gameObject) {
                m_originalThirdPersonCamera = QTransform.Local(m_thirdPersonCamera);
                m_thirdPersonCamera.gameObject.SetActive(true);
            }

            // The snap comes first so the animator update inside ActivateAnimation evaluates at
            // the slot's position.
            transform.SetPositionAndRotation(m_slot.Transform.position, m_slot.Transform.rotation);
            ActivateAnimation();
        }

        RaiseUserSlotChangedEvent();
    }

    void RaiseUserSlotChangedEvent() {
        UserAnimationSlotChangedEvent eventArgs;
        eventArgs.ActiveUserSlots = m_slots;
        eventArgs.SlotIndex = m_slotIndex;
        m_userAnimationSlotChangedEvent.Raise(ref eventArgs);
    }

    /// <summary>
    /// Clips, then layers, then parameters are applied before a forced animator step of
    /// Time.deltaTime, so the new pose shows this frame; backpack constraints stay on only when the
    /// slot gives no backpack transform for OnAnimatorMove to follow.
    /// </summary>
    void ActivateAnimation() {
        ApplyOverrides();
        ApplyLayers();
        ApplyParameters();
        SetBackpackConstraints(m_slot.Backpack == null);
        m_animator.Update(Time.deltaTime);
    }

    void DeactivateAnimation() {
        // Reverse order of ActivateAnimation, with constraints re-enabled whatever the slot was.
        SetBackpackConstraints(true);
        RestoreParameters();
        RestoreLayers();
        RestoreOverrides();
    }

    void SetBackpackConstraints(bool enable) {
        foreach (var constraint in m_backpackConstraints) constraint.enabled = enable;
    }

    void RestorePose() {
        // A dead character stays where it is; otherwise ExitTransform wins, or the captured
        // relative pose is re-applied to the slot transform's current world placement.
        if (!m_health.IsDead) {
            if (m_slot.ExitTransform != null) {
                transform.SetPositionAndRotation(m_slot.ExitTransform.position, m_slot.ExitTransform.rotation);
            } else {
                QTransform.CalculateWorldTransform(m_relativeOriginalPose, m_slot.Transform).AssignTo(transform);
            }
        }

        m_relativeOriginalPose = default;
    }

    void ApplyParameters() {
        // Example: a slot sets a bool to true while it is false; the hash and false are recorded,
        // so RestoreParameters writes false back.
        m_parameterState.Clear();
        foreach (var p in m_slot.AnimationParameters) {
            var hash = Animator.StringToHash(p.Name);
            var originalValue = m_animator.GetParameterValue(hash, p.Type);
            m_animator.SetParameterValue(hash, p.Type, p.Value);
            m_parameterState.Add((hash, p.Type, originalValue));
        }
    }

    void RestoreParameters() {
        foreach (var p in m_parameterState) {
            m_animator.SetParameterValue(p.index, p.type, p.value);
        }
        m_parameterState.Clear();
    }

    void ApplyComponents() {
        m_componentState = default;
        for (int i = 0; i < m_inactiveComponents.Length; i++) {
            // Components that were already inactive before entry stay inactive after
            // RestoreComponents.
            m_componentState[i] = m_inactiveComponents[i].GetActive();
            m_inactiveComponents[i].SetActive(false);
        }
    }

    void RestoreComponents() {
        for (int i = 0; i < m_inactiveComponents.Length; i++) {
            m_inactiveComponents[i].SetActive(m_componentState[i]);
        }
        m_componentState = default;
    }

    void ApplyLayers() {
        m_layerMask = default;
        foreach (var layer in m_slot.AnimationLayers) {
            var layerIndex = m_animator.GetLayerIndex(layer);
            // Layer names the animator lacks give -1 and are skipped.
            if (layerIndex >= 0) {
                m_layerMask[layerIndex] = true;
                m_animator.SetLayerWeight(layerIndex, 1);
            }
        }
    }

    void RestoreLayers() {
        var layerCount = m_animator.layerCount;
        for (int i = 0; i < layerCount; i++) {
            // Raised layers go back to weight 0, whatever weight they had before.
            if (m_layerMask[i]) m_animator.SetLayerWeight(i, 0);
        }
        m_layerMask = default;
    }

    void ApplyOverrides() {
        // Only when the slot has overrides and none are applied; the current controller is
        // remembered so RestoreOverrides can put it back.
        if (m_slot.AnimationOverrides.Length > 0 && m_originalController == null) {
            m_originalController = m_animator.runtimeAnimatorController;
            foreach (var o in m_slot.AnimationOverrides) {
                m_overrides.Add(KeyValuePair.Create(o.OriginalClip, o.OverrideClip));
            }
            m_overrideController.ApplyOverrides(m_overrides);
            m_animator.runtimeAnimatorController = m_overrideController;
        }
    }

    void RestoreOverrides() {
        if (m_originalController != null) {
            // Every override is set to a null clip before swapping back, so the reused override
            // controller keeps no clip mapping into the next slot.
            for (int i = 0; i < m_overrides.Count; i++) {
                m_overrides[i] = KeyValuePair.Create(m_overrides[i].Key, (AnimationClip) null);
            }
            m_overrideController.ApplyOverrides(m_overrides);
            m_overrides.Clear();
            m_animator.runtimeAnimatorController = m_originalController;
            m_originalController = null;
        }
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void Editor_RefreshPreview() {
        if (!Application.isPlaying) {
            var newSlot = m_slots?.Slots.At(Mathf.Clamp(m_slotIndex, 0, m_slots.Slots.Count)) ?? default;
            if (!m_slot.Equals(newSlot)) {
                if (m_slot.Transform != null) {
                    DeactivateAnimation();
                    transform.SetLocalRotationX(0);
                    transform.SetLocalRotationZ(0);
                    m_slot = new ActiveUserSlots.UserSlot {Transform = transform};
                    m_animator.Update(0.01f);
                }

                m_slot = newSlot;

                if (m_slot.Transform != null) {
                    ActivateAnimation();
                }
            }

            if (m_slot.Transform != null) {
                RestoreLayers();
                ApplyLayers();
                RestoreParameters();
                ApplyParameters();
                m_animator.Update(0.01f);
            }
        }
    }

    bool IPersistentSaveCondition.ShouldSave() {
        // Saved only while the user holds a slots component.
        return m_slots != null;
    }

    void IPersistentBehaviourBase<DataActiveUserAnimation>.Save(DataActiveUserAnimation data) {
        data.RelativePose = m_relativeOriginalPose;
    }

    void IPersistentBehaviourLateLoad<DataActiveUserAnimation>.LateLoad(DataActiveUserAnimation data) {
        m_relativeOriginalPose = data.RelativePose;
    }
}
