/*
 * Detonates a user's live projectiles on alt-fire. The owning client sends a command, and the
 * command handler starts the Explode coroutine and sends an RPC that plays the Detonate animator
 * trigger and raises m_onDetonateRpc. Explode gathers every tracked projectile fired by this
 * weapon's user, waits m_delay seconds, then hits each one still live, spacing them 0.05 s apart.
 * m_exploding blocks a second detonation until the chain ends, and OnDisable clears it along with
 * the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class DetonatorInput : NetworkBehaviour
{
    [NotNull]
    [SerializeField]
    private Weapon m_weapon;
    [SerializeField] 
    private UnityEvent m_onDetonateRpc;
    [SerializeField]
    private float m_delay = 1;

    private bool m_exploding;

    private static readonly RpcCall<DetonatorInput> m_rpcExplode = new RpcCall<DetonatorInput>((comp, data) => comp.OnRpcExplode());
    private static readonly CommandCall<DetonatorInput> m_cmdExplode = new CommandCall<DetonatorInput>((comp, data) => comp.OnCmdExplode());
    /// <summary>
    /// Shared by every instance; a WaitForSeconds can be yielded again, so the chain spacing needs
    /// no new allocation per projectile.
    /// </summary>
    private static readonly YieldInstruction m_chainDelay = new WaitForSeconds(0.05f);
    private Queue<Projectile> m_liveProjectiles = new Queue<Projectile>(16);
    
    private void OnDisable()
    {
        m_exploding = false;
        m_liveProjectiles.Clear();
    }

    private void Update()
    {
        // Trigger.IsReady gates input, so alt-fire does nothing while the weapon's trigger is not
        // ready.
        if (m_weapon.IsLocallyActive && m_weapon.Trigger.IsReady && m_weapon.HasFireInput && m_weapon.Input.AltFire.triggered)
        {
            m_cmdExplode.CallCommand(this);
        }
    }

    private void OnCmdExplode()
    {
        if (!m_exploding)
        {
            m_exploding = true;
            // A coroutine keeps running when only this component is disabled, and OnDisable resets
            // m_exploding, so an older Explode could still be draining the shared queue; stopping
            // it first keeps the two from mixing.
            StopAllCoroutines();
            m_liveProjectiles.Clear();
            StartCoroutine(Explode());
            m_rpcExplode.CallRpc(this);
        }
    }

    private void OnRpcExplode()
    {
        m_weapon.User.Animators.SetTrigger(AnimatorHash.Detonate);
        m_onDetonateRpc.Invoke();
    }

    private IEnumerator Explode()
    {
        m_liveProjectiles.Clear();
        foreach (DetonatedProjectileLookup lookup in DetonatedProjectileLookup.Instances)
        {
            if(lookup.Projectile.Source == m_weapon.User)
                m_liveProjectiles.Enqueue(lookup.Projectile);
        }

        yield return new WaitForSeconds(m_delay);
        
        // The projectile list is fixed before the wait, so each entry is checked again: it may
        // have been destroyed, changed owner or already hit something in the meantime.
        while (m_liveProjectiles.TryDequeue(out var proj))
        {
            // Make sure that projectile is still alive
            if (proj && proj.Source == m_weapon.User && proj.IsLive && proj.isActiveAndEnabled)
            {
                proj.OnHit(new Contact(proj.transform.position, proj.transform.forward));
                // The delay only follows a real detonation, so skipped projectiles do not stretch
                // the chain.
                yield return m_chainDelay;
            }
        }

        // Only reached when the chain finishes, which allows the next detonation.
        m_exploding = false;
    }
}
