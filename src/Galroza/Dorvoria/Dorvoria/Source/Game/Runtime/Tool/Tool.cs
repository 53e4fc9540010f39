using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// An object held in the hands of a <see cref="ToolUser"/> (weapons, hand computer...): spawned from its
/// <see cref="ToolItemDefinition"/>, animated together with its user, driven by the user's input.
/// </summary>
public class Tool : NetworkBehaviour
{
    [SerializeField, Tooltip("Item this tool is the instance of")]
    private ToolItemDefinition m_item;
    [SerializeField, Tooltip("Animator controller of the user holding this tool, default controller when null")]
    private RuntimeAnimatorController m_userAnimatorController;
    [SerializeField, Tooltip("First person rendering data, can be null")]
    private ToolFirstPersonData m_firstPersonData;
    [SerializeField, Tooltip("Crosshair shown while the tool is held, default crosshair when null")]
    private RectTransform m_crosshairPrefab;
    [SerializeField, NotNull, Tooltip("Animators of the tool itself")]
    private Animator[] m_animators = EmptyArray<Animator>.Value;

    private ToolUser m_user;

    public ToolItemDefinition Item => m_item;
    public RuntimeAnimatorController UserAnimatorController => m_userAnimatorController;
    public ToolFirstPersonData FirstPersonData => m_firstPersonData;
    public RectTransform CrosshairPrefab { get => m_crosshairPrefab; set => m_crosshairPrefab = value; }
    public Animator[] Animators => m_animators;

    /// <summary> The user holding the tool (in the parents), null when held by nobody. </summary>
    public ToolUser User => m_user != null ? m_user : (m_user = GetComponentInParent<ToolUser>());

    /// <summary> Input of the user, null for users without input (AI, turrets). </summary>
    public ToolInput Input => User != null ? User.ToolInput : null;

    public bool HasFireInput => Input != null && Input.HasFireInput;

    /// <summary> Whether the tool is active and driven by the input of this machine's player. </summary>
    public bool IsLocallyActive => isActiveAndEnabled && hasAuthority && Input != null;

    /// <summary> Called by <see cref="Tools"/> when the tool is taken into hands. </summary>
    public virtual void OnActivated(bool justEquipped)
    {
        if (justEquipped)
            SetAnimatorTrigger(AnimatorHash.Equip);
    }

    /// <summary> Called by <see cref="Tools"/> before the tool is put away. </summary>
    public virtual void OnDeactivated()
    {
    }

    /// <summary> Called when the animators of the user were rebuilt: parameters set on them must be set again. </summary>
    public void UpdateAnimatorState()
    {
        gameObject.Raise(new ToolAnimatorResetEvent(this));
    }

    public void EnableAnimators(bool enable)
    {
        foreach (var animator in m_animators)
            animator.enabled = enable;
    }

    public void SetAnimatorTrigger(int hash)
    {
        if (User != null)
            User.Animators.SetTrigger(hash);
    }

    public void SetAnimatorBool(int hash, bool value)
    {
        if (User != null)
            User.Animators.SetBool(hash, value);
    }

    public void SetAnimatorFloat(int hash, float value)
    {
        if (User != null)
            User.Animators.SetFloat(hash, value);
    }
}
