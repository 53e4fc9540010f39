/*
 * Writes an animator bool parameter when this component is enabled and again when it is disabled.
 * Each write can be configured as true, false, or no write at all.
 */
using UnityEngine;

public class AnimatorParameterBool : MonoBehaviour
{
    [SerializeField, NotNull] private Animator m_animator = default;
    [SerializeField, NotNull] private string m_boolParameterName = default;
    [SerializeField, Tooltip("Value set when component is enabled")] private NullableBool m_enabledValue = NullableBool.True;
    [SerializeField, Tooltip("Value set when component is disabled")] private NullableBool m_disabledValue = NullableBool.False;

    private int m_parameterId;

    private void Awake()
    {
        // The name is hashed in Awake, which runs before the first OnEnable of an active object,
        // so the enable handler already has the hash.
        m_parameterId = Animator.StringToHash(m_boolParameterName);
    }

    private void OnEnable()
    {
        // Nothing skips the write and leaves the parameter's current value unchanged.
        if (m_enabledValue != NullableBool.Nothing)
        {
            m_animator.SetBool(m_parameterId, m_enabledValue == NullableBool.True);
        }
    }

    private void OnDisable()
    {
        if (m_disabledValue != NullableBool.Nothing)
        {
            m_animator.SetBool(m_parameterId, m_disabledValue == NullableBool.True);
        }
    }

    /// <summary>
    /// Nothing is 0, but both fields are initialized to True and False respectively.
    /// </summary>
    private enum NullableBool
    {
        Nothing,
        True,
        False,
    }
}
