/*
 * Fades the crosshair toward a target opacity, the lowest of three factors: aiming down sights,
 * whether the active tool's aim point is in range, and whether the user can fire.
 * CalculateTargetAlpha combines the factors, Update moves the current alpha toward the result, and
 * ApplyAlpha writes it to the CanvasGroup and to each listed graphic. The tool user is found
 * through the parent's crosshair source and cached by reference between calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrosshairAlpha : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private MaskableGraphic[] m_graphics = EmptyArray<MaskableGraphic>.Value;

    [SerializeField]
    private CanvasGroup m_group = default;

    [SerializeField]
    [Tooltip("When true, crosshair is visible with HUD off in options")]
    private bool m_visibleWithHudOff = default;

    [SerializeField]
    private float m_sprintAlpha = 0.3f;

    [SerializeField]
    private float m_aimAlpha = default;

    [SerializeField]
    private float m_outOfRangeAlpha = 0.3f;

    [SerializeField]
    private float m_fadeDuration = 0.4f;

    [SerializeField]
    [Tooltip("Values smaller than one will show weapon is out of range, even when it actually can hit target")]
    private float m_rangeModifier = 1;

    [SerializeField]
    private float m_selfHitAlpha = 1;

    [SerializeField]
    private float m_otherHitAlpha = 1;

    [SerializeField]
    private bool m_useEffectiveRange;

    private ToolUser m_toolUser;
    private float m_alpha;
    private ICrosshairSourceProvider m_source;

    /// <summary>
    /// Editor reset picks up a CanvasGroup on the same object, if there is one.
    /// </summary>
    private void Reset()
    {
        TryGetComponent(out m_group);
    }

    private void Awake()
    {
        m_source = GetComponentInParent<ICrosshairSourceProvider>();
    }

    /// <summary>
    /// Enabling snaps straight to the target alpha so the crosshair does not fade in from a stale
    /// value.
    /// </summary>
    private void OnEnable()
    {
        m_alpha = CalculateTargetAlpha();
        ApplyAlpha();
    }

    private void Update()
    {
        // The step is deltaTime / m_fadeDuration, so a full swing from 0 to 1 takes m_fadeDuration
        // seconds (0.4 s by default).
        m_alpha = Mathf.MoveTowards(m_alpha, CalculateTargetAlpha(), Time.deltaTime / m_fadeDuration);
        ApplyAlpha();
    }

    private void ApplyAlpha()
    {
        // Hidden when the global HUD input flag is off. When the HUD option is off, the crosshair
        // stays visible only if m_visibleWithHudOff is set.
        float alpha = (Options.Instance.ShowHUD || m_visibleWithHudOff) && InputManager.ShowHud ? m_alpha : 0;

        if (m_group != null)
        {
            m_group.alpha = alpha;
        }

        foreach (MaskableGraphic i in m_graphics)
        {
            Color c = i.color;
            c.a = alpha;
            i.color = c;
        }
    }

    private float CalculateTargetAlpha()
    {
        float alpha = 1;

        // Tool factors apply only when a user is found and its active tool is a Tool; the movement
        // factor always applies.
        if (m_source.TryCacheUser(ref m_toolUser) && m_toolUser.ActiveTool.TryCast(out Tool tool))
        {
            alpha = Mathf.Min(GetAimAlpha(tool), GetOutOfRangeAlpha(tool));
        }

        alpha = Mathf.Min(alpha, GetMovementAlpha());

        return alpha;
    }

    private float GetAimAlpha(Tool tool)
    {
        switch (tool)
        {
            case Weapon weapon:
                return weapon.Trigger.Input.AltFiring ? m_aimAlpha : 1f;

            default:
                return 1f;
        }
    }

    private float GetOutOfRangeAlpha(Tool tool)
    {
        switch (tool)
        {
            case Weapon weapon:
                // Range uses squared distances. With range 50 and modifier 0.8 the limit is 40, so
                // a hit 45 units from the aim origin counts as out of range.
                float range = (m_useEffectiveRange ? weapon.EffectiveRange : weapon.Range) * m_rangeModifier;

                if (weapon.Receiver.HitTest(weapon.Reloader.LoadedAmmo, out HitData hitData))
                {
                    var distance = hitData.Position - weapon.User.AimOrigin.Position;
                    if (distance.sqrMagnitude <= range * range)
                    {
                        // Hits on the user's own object use a separate alpha from hits on anything
                        // else.
                        return hitData.Root == weapon.User.gameObject ? m_selfHitAlpha : m_otherHitAlpha;
                    }
                }
                return m_outOfRangeAlpha;

            case BuildingTool buildingTool:
                float buildRadius = buildingTool.BuildRadius * m_rangeModifier;
                GameObject target = buildingTool.Target;

                // With no target, the building tool always counts as out of range.
                if (target != null)
                {
                    var distance = target.transform.position - buildingTool.User.AimOrigin.Position;
                    if (distance.sqrMagnitude <= buildRadius * buildRadius)
                    {
                        return 1;
                    }
                }
                return m_outOfRangeAlpha;

            default:
                return 1;
        }
    }

    private float GetMovementAlpha()
    {
        // Dimmed to the sprint alpha when no user is found, or when the user's tool input exists
        // but cannot fire.
        return !m_source.TryCacheUser(ref m_toolUser)
            || (m_toolUser.ToolInput != null && !m_toolUser.ToolInput.CanFire) ? m_sprintAlpha : 1;
    }
}
