/*
 * Each frame, the animator uses the ammo controller when the weapon's reloader has more than zero
 * loaded ammo, and the no-ammo controller otherwise; the controller is only reassigned when this
 * choice changes.
 */
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Switches animator controller based on amount of ammo weapon has
/// </summary>
public class WeaponAnimatorSwitch : MonoBehaviour
{
    [NotNull, SerializeField]
    private Weapon m_weapon;
    [NotNull, SerializeField]
    private Animator m_animator;
    [NotNull, SerializeField]
    private RuntimeAnimatorController m_ammoController;
    [NotNull, SerializeField]
    private RuntimeAnimatorController m_noAmmoController;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so the weapon field is
    /// filled from the same GameObject.
    /// </summary>
    private void Reset()
    {
        TryGetComponent(out m_weapon);
    }

    private void Update()
    {
        var controller = m_weapon.Reloader.LoadedAmmoAmount > 0 ? m_ammoController : m_noAmmoController;
        if (controller != m_animator.runtimeAnimatorController)
        {
            // Defaults are written back before the swap so properties animated by the outgoing
            // controller are restored.
            m_animator.WriteDefaultValues();
            m_animator.runtimeAnimatorController = controller;
        }
    }
}
