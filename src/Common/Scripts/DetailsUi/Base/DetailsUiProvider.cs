/*
 * Pairs a DetailsUi prefab with the component it should display, and exposes both through
 * IDetailsUiProvider properties. A validator reports when the target's type doesn't match the
 * prefab's TargetType. The editor button searches for a matching component on this object, then in
 * its children, then in its parents. Each assignment records an undo step and marks the object
 * dirty.
 */
using UnityEngine;

public class DetailsUiProvider : MonoBehaviour, IDetailsUiProvider
{
    [NotNull, SerializeField] DetailsUi m_uiPrefab = null;
    [NotNull, SerializeField] Component m_target = null;

    [Validate]
    protected ValidationErrors ValidatePrefab =>
        m_uiPrefab != null
        && m_target != null
        && !m_target.GetType().Is(m_uiPrefab.TargetType)
            ? "Selected DetailsUi requires '" + m_uiPrefab.TargetType.Name + "' component."
            : default(string);

    public DetailsUi Prefab {
        get {
            return m_uiPrefab;
        }
        set {
            m_uiPrefab = value;
        }
    }
    public Component Target {
        get {
            return m_target;
        }
        set {
            m_target = value;
        }
    }

    [Button(ButtonFlags.CustomMask)]
    protected void FindComponent()
    {
        if (m_uiPrefab != null) {
            // Short-circuit order: this object, then children, then parents. The search stops at
            // the first component found.
            if (!TrySetTarget(GetComponent(m_uiPrefab.TargetType))
                && !TrySetTarget(GetComponentInChildren(m_uiPrefab.TargetType))) {
                TrySetTarget(GetComponentInParent(m_uiPrefab.TargetType));
            }
        }
    }

    /// <summary>
    /// Returns false on null and leaves the current target untouched, so FindComponent can fall
    /// through to the next search.
    /// </summary>
    protected bool TrySetTarget(Component target)
    {
        if (target != null) {
            EditorUtils.RecordUndo(this, "Assign target");
            m_target = target;
            EditorUtils.SetDirty(this);
            return true;
        }
        return false;
    }
}
