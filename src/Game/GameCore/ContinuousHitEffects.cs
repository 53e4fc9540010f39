/*
 * Keeps one pooled hit effect playing at the weapon's current hit point for as long as the weapon
 * fires. On the server, the weapon's Fire event enables the component through an RPC, and Update
 * disables it the same way once firing stops. While the component is enabled, each frame runs a
 * hit test, picks a prefab by tree hit or physics material, and then either spawns it or moves the
 * instance already playing. Disabling stops the instance and releases it.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[DisallowMultipleComponent]
public class ContinuousHitEffects : NetworkBehaviour
{
    [NotNull]
    [SerializeField]
    Weapon m_weapon;

    [SerializeField]
    WeaponEffectFlags m_flags;

    [SerializeField]
    PooledPrefab m_treeEffect;

    [SerializeField]
    PooledPrefab m_defaultEffect;

    [SerializeField]
    Element[] m_elements = EmptyArray<Element>.Value;

    [SerializeField]
    Transform m_rotationOverride;

    /// <summary>
    /// The delegate is stored so that OnDestroy can unsubscribe the same instance it subscribed.
    /// </summary>
    WeaponEventDelegate m_onEvent;

    /// <summary>
    /// This is the prefab that produced m_activeInstance. Each frame's choice is compared against
    /// it to decide between moving the instance and respawning.
    /// </summary>
    PooledPrefab m_activePrefab;

    PooledPrefab m_activeInstance;

    /// <summary>
    /// This RPC sets the component's enabled flag; the server uses it to start and stop the
    /// effects.
    /// </summary>
    static RpcCall<ContinuousHitEffects, bool> m_rpcEnabled = new RpcCall<ContinuousHitEffects, bool>(
        (comp, enabled) => { comp.enabled = enabled; },
        false, default, default);

    public Weapon Weapon => m_weapon;

    void Awake()
    {
        // The component starts disabled, and only a Fire event turns it on.
        enabled = false;
        if (NetworkServer.active)
        {
            m_onEvent = OnEvent;
            m_weapon.Event += m_onEvent;
        }
    }

    void OnDestroy()
    {
        if (NetworkServer.active)
        {
            m_weapon.Event -= m_onEvent;
        }
    }

    void OnDisable()
    {
        StopEffects();
    }


    void Update()
    {
        // Clients skip this check and keep playing effects until the RPC disables them.
        if (NetworkServer.active && !m_weapon.IsFiring)
        {
            m_rpcEnabled.CallRpc(this, false);
            return;
        }

        PlayEffects();
    }

    void OnEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        // The RPC is sent only on the first Fire while disabled, not on every shot.
        if (!enabled && eventType == WeaponEventKind.Fire)
        {
            m_rpcEnabled.CallRpc(this, true);
        }
    }

    protected virtual bool HitTest(out HitData hit)
    {
        var weaponReceiver = m_weapon.Receiver;
        var loadedAmmo = m_weapon.Reloader.LoadedAmmo;
        return weaponReceiver.HitTest(loadedAmmo, out hit);
    }

    void PlayEffects()
    {
        PooledPrefab instance = HitTest(out var hit) && TryGetEffect(m_elements, hit, m_treeEffect, m_defaultEffect, out var e) ? e : null;

        if (instance == null)
        {
            StopEffects();
            return;
        }

        // A different prefab, such as when a hit moves from one material to another, stops the old
        // instance and spawns the new one under its pool. The same prefab just moves the existing
        // instance.
        if (m_activePrefab != instance)
        {
            StopEffects();
            m_activePrefab = instance;
            var rotation = m_rotationOverride != null ? m_rotationOverride.rotation : WeaponHitExtensions.CalculateRotation(m_flags, hit.ColliderObject, hit.Direction, hit.Normal);
            m_activeInstance = instance.Instantiate(instance.Pool.transform, hit.Position, rotation);
        }
        else
        {
            var rotation = m_rotationOverride != null ? m_rotationOverride.rotation : WeaponHitExtensions.CalculateRotation(m_flags, hit.ColliderObject, hit.Direction, hit.Normal);
            m_activeInstance.transform.SetPositionAndRotation(hit.Position, rotation);
        }
    }

    void StopEffects()
    {
        if (m_activeInstance != null)
        {
            m_activeInstance.Stop();
            m_activeInstance = null;
        }

        m_activePrefab = null;
    }

    static bool TryGetEffect(Element[] effects, in HitData data, PooledPrefab treeEffect, PooledPrefab defaultEffect, out PooledPrefab effect)
    {
        // Tree hits win over materials, and the first element that matches a material wins. An
        // unlisted material falls back to the default effect. A hit with no material gives no
        // effect, which stops anything that is playing.
        if (data.IsTreeHit())
        {
            effect = treeEffect;
            return effect != null;
        }

        if (data.TryGetHitMaterial(out var mat))
        {
            foreach (var e in effects)
            {
                if (e.Material == mat)
                {
                    effect = e.Effect;
                    return effect != null;
                }
            }

            effect = defaultEffect;
            return effect != null;
        }

        effect = null;
        return false;
    }

    [Serializable]
    public struct Element
    {
        public PhysicsMaterial Material;
        public PooledPrefab Effect;
    }
}
