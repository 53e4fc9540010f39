/*
 * Holds the first-person hands animator, any additional animators and the hand renderers, and
 * passes the animator's root-motion and IK callbacks to subscribers through two events. When
 * nothing subscribes to AnimatorMove, the hands are held at the local pose captured in Awake.
 * ExecuteAlways makes these callbacks run in edit mode too, and execution order 500 puts
 * LateUpdate after default-order scripts, where a zero-time animator update refreshes the pose.
 */
using System;
using Rock;
using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// Performs custom transform animation with callbacks for IK and Move.
/// </summary>
[ExecuteAlways]
[DefaultExecutionOrder(500)]
public class FirstPersonHands : MonoBehaviour
{
    /// <summary>
    /// Called when the <see cref="Animator"/> updates the <see cref="UnityEngine.Animator.ApplyBuiltinRootMotion"/>.
    /// </summary>
    public event Action<Animator> AnimatorMove;

    /// <summary>
    /// Called when the <see cref="Animator"/> update the IK
    /// </summary>
    public event Action<Animator, int> AnimatorIK;

    [NotNull]
    [SerializeField, Tooltip("First person hands animator")]
    private Animator m_animator = null;

    [NotNull]
    [SerializeField, Tooltip("Additional animators for things like hand computer")]
    private Animator[] m_additionalAnimators = null;

    [NotNull]
    [SerializeField, Tooltip("Animator controller for empty hands")]
    private RuntimeAnimatorController m_defaultController;

    [NotNull]
    [SerializeField]
    private Renderer[] m_renderers = EmptyArray<Renderer>.Value;

    private ArrayReader<Renderer> m_additionalRenderers = ArrayReader<Renderer>.Empty;

    /// <summary>
    /// The local pose at Awake; OnAnimatorMove falls back to it when AnimatorMove has no
    /// subscriber.
    /// </summary>
    private QTransform m_defaultLocalTransform;

    public Animator Animator { get { return m_animator; } }

    public ArrayReader<Animator> AdditionalAnimators { get { return m_additionalAnimators; } }

    public RuntimeAnimatorController DefaultController { get { return m_defaultController; } }

    public ArrayReader<Renderer> Renderers { get { return m_renderers; } }

    public ArrayReader<Renderer> AdditionalRenderers { get { return m_additionalRenderers; } set { m_additionalRenderers = value; } }

    private void Awake()
    {
        // Captured once, so later moves of the transform don't change the pose that OnAnimatorMove
        // restores.
        m_defaultLocalTransform = QTransform.Local(transform);
    }

    private void OnAnimatorMove()
    {
        // Because OnAnimatorMove is defined, Unity leaves root motion to this script; without a
        // subscriber the hands are pinned to the saved pose with unit scale.
        if (AnimatorMove != null)
        {
            AnimatorMove(m_animator);
        }
        else
        {
            transform.localScale = Vector3.one;
            transform.localPosition = m_defaultLocalTransform.Position;
            transform.localRotation = m_defaultLocalTransform.Orientation;
        }
    }

    private void OnAnimatorIK(int layerIndex)
    {
        AnimatorIK?.Invoke(m_animator, layerIndex);
    }

    private void LateUpdate()
    {
        // A zero delta re-evaluates the pose without advancing animator time, so changes that
        // earlier scripts made this frame appear in this frame's pose.
        m_animator.Update(0.0f);
    }

    public void SetVisible(bool visible)
    {
        // Only the serialized renderers are toggled; AdditionalRenderers are left as they are.
        foreach (var renderer in m_renderers)
        {
            renderer.enabled = visible;
        }
    }

    [Button]
    public void FindRenderers()
    {
        // Replaces the serialized list with whatever FirstPersonUtils finds under this transform.
        m_renderers = FirstPersonUtils.FindRenderers(transform);
    }

    [Validate]
    protected ValidationErrors ValidateRenderers()
    {
        return FirstPersonUtils.ValidateRenderers(transform, m_renderers);
    }
}
