/*
 * While its weapon is locally active, runs a hit test each frame along the loaded ammo's stats. It
 * highlights the hit object in a constant color, either the collider's object or, if
 * m_useRootTarget is set, the hit root. When the target changes, the old highlighter is disabled
 * and one is fetched or added on the new target. The weapon's own user is never highlighted.
 * Disabling the component switches the current highlight off.
 */
using UnityEngine;
using Unity.Mathematics;

public class WeaponTargetHighlight : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Weapon m_weapon;

    [SerializeField] private Color m_color = Color.yellow;

    [SerializeField] private bool m_useRootTarget;

    private HighlightingSystem.Highlighter m_target;

    private void Reset()
    {
        // When the component is reset in the editor, this fills the weapon reference from the same
        // GameObject.
        TryGetComponent(out m_weapon);
    }

    private void OnDisable()
    {
        if(m_target != null)
        {
            m_target.enabled = false;
            m_target = null;
        }
    }

    private void Update()
    {
        // When the weapon is not locally active, the current highlight is left as it is.
        if(m_weapon.IsLocallyActive)
        {
            var receiver = m_weapon.Receiver;
            var ammoStats = m_weapon.Reloader.LoadedAmmo;
            var activeTarget = receiver.HitTest(in ammoStats, out var hitData) ? m_useRootTarget ? hitData.Root : hitData.ColliderObject : null;
            SetTarget(activeTarget);
        }
    }

    private void SetTarget(GameObject newTarget)
    {
        // The user is treated as no target, so an aim that hits the user clears the highlight.
        if(newTarget == m_weapon.User.gameObject)
            newTarget = null;
        
        var currentTarget = m_target.GetGameObject();
        if(newTarget != currentTarget)
        {
            if(m_target != null)
            {
                m_target.enabled = false;
            }

            // Highlighters are added to targets on demand and later only disabled, not removed.
            m_target = newTarget != null ? newTarget.GetOrAddComponent<HighlightingSystem.Highlighter>() : null;

            if(m_target != null)
            {
                m_target.ConstantOn(m_color);
                m_target.enabled =  true;
            }
        }
    }
}
