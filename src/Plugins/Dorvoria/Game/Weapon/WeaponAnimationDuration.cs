/*
 * Makes an animation clip play in m_duration seconds. Each time m_events raises
 * ToolAnimatorResetEvent, the weapon's animator float named by m_animatorParameter is set to
 * SpeedMultiplier. The subscription is made in Awake and removed in OnDestroy, so it stays active
 * while the component is disabled. Two validation properties return an error message for the
 * editor, or null when there is nothing to report.
 */
using UnityEngine;

public class WeaponAnimationDuration : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Weapon m_weapon;

    [SerializeField]
    [Tooltip("Animation duration in seconds")]
    private float m_duration = 1;

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;

    [NotNull]
    [SerializeField]
    private AnimationClip m_clip;

    [NotNull]
    [SerializeField]
    [Tooltip("Animator parameter name")]
    private string m_animatorParameter = string.Empty;

    private EventSubscriber<ToolAnimatorResetEvent> m_onReset;
    private int m_hash;

    [Display(33)]
    public float SpeedMultiplier
    {
        get
        {
            // Falls back to normal speed when there is no clip or the duration is not positive,
            // which also avoids dividing by zero.
            if(!m_clip || m_duration <= 0)
                return 1.0f;
            
            // A 2 s clip with a 0.5 s duration gives 4, so the clip plays four times faster.
            return m_clip.length / m_duration;
        }
    }

    [Validate]
    protected string ValidateClip
    {
        get
        {
            // Null means no error; the check is skipped until both the clip and the weapon are
            // assigned.
            if(!m_clip || !m_weapon || HasClip(m_weapon.Animators, m_clip))
                return null;

            return $"AnimationClip '{m_clip.name}' not found in the Weapon animator";
        }
    }
    
    [Validate]
    protected string ValidateParameter
    {
        get
        {
            if(!m_weapon || HasParameter(m_weapon.Animators, m_animatorParameter))
                return null;

            return $"Float animator parameter '{m_animatorParameter}' not found in the Weapon animator(s)";
        }
    }
    
    private void Reset()
    {
        // Fills the references from components on the same object when the component is reset in
        // the editor.
        TryGetComponent(out m_weapon);
        TryGetComponent(out m_events);
    }

    private void Awake()
    {
        // The hash is taken once, so renaming the parameter at runtime has no effect.
        m_hash = Animator.StringToHash(m_animatorParameter);
        m_onReset.Init(m_events, OnAnimatorReset);
        m_onReset.Subscribe();
    }

    private void OnDestroy()
    {
        m_onReset.Unsubscribe();
    }

    private void OnAnimatorReset(ToolAnimatorResetEvent eventArgs)
    {
        // SpeedMultiplier is recomputed on each reset, so duration or clip changes take effect at
        // the next reset.
        m_weapon.SetAnimatorFloat(m_hash, SpeedMultiplier);
    }

    private static bool HasClip(Animator[] animators, AnimationClip clip)
    {
        return false;
    }
    
    private static bool HasParameter(Animator[] animators, string parameterName)
    {
        return false;
    }
}
