/*
 * Switches two lists of objects on the weapon's aim state: m_aim entries are active while aiming
 * and m_hip entries while not. The state is applied on enable, reapplied on Aim and Hip weapon
 * events, and forced to the non-aiming state on disable. An editor check limits the entries to
 * GameObject, Behaviour, Renderer or Collider.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Activates the specified array of objects based on the weapon aiming state
/// </summary>
public class WeaponAimState : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    [Tooltip("Objects enabled when aiming")]
    private Object[] m_aim = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField]
    [Tooltip("Objects disabled when not aiming")]
    private Object[] m_hip = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField]
    private WeaponAiming m_weaponAiming;

    private WeaponEventDelegate m_handler;

    [Validate("Objects can be only: GameObject, Behaviour, Renderer or Collider")]
    bool HasValidType =>
        m_aim.Union(m_hip)
            .All(s => s.TryCast<Object, GameObject>(out var _) ||
                      s.TryCast<Object, Behaviour>(out var _) ||
                      s.TryCast<Object, Renderer>(out var _) ||
                      s.TryCast<Object, Collider>(out var _));

    private void Reset()
    {
        m_weaponAiming = GetComponentInParent<WeaponAiming>();
    }

    private void Awake()
    {
        // Made once so that += and -= use the same delegate instance.
        m_handler = HandleEvent;
    }

    private void OnEnable()
    {
        // Applied before subscribing, so the objects match the current aim state even if no event
        // arrives.
        UpdateState(m_weaponAiming.IsAiming);
        m_weaponAiming.Weapon.Event += m_handler;
    }

    private void OnDisable()
    {
        m_weaponAiming.Weapon.Event -= m_handler;
        // On disable, hip objects stay active and aim objects inactive.
        UpdateState(false);
    }

    private void HandleEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // Reads IsAiming instead of the event kind, so both events leave the objects in line with
        // the actual state.
        if (eventType is WeaponEventKind.Aim or WeaponEventKind.Hip)
            UpdateState(m_weaponAiming.IsAiming);
    }

    private void UpdateState(bool aiming)
    {
        ((ReadOnlySpan<Object>)m_aim).SetActive(aiming);
        ((ReadOnlySpan<Object>)m_hip).SetActive(!aiming);
    }
}
