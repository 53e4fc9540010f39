/*
 * Gates a weapon's attacks on a fixed-timestep timer. FixedUpdate advances the elapsed time and
 * starts an attack once firing is requested, the cooldown has passed and loaded ammo remains. Each
 * attack resets the timer and sets the cooldown from the ammo's rate of fire. Every following step
 * runs OnAttacking, which fires and consumes one round once the delay has elapsed. When a target
 * is required, a hit test picks it before firing and on each attacking step. Whether that target
 * is the wielder is synced as one bool and switches the self/other indicator objects.
 */
using UnityEngine;
using UnityEngine.Networking;
using Unity.Mathematics;

public class WeaponTriggerCooldown : WeaponTrigger
{
    [SerializeField][Tooltip("Delay between pulling trigger and firing")]
    private float m_delay;
    [SerializeField][Tooltip("Minimum time between equipping weapon and firing")]
    private float m_equipDelay;
    [SerializeField][Tooltip("True when target is required before firing a weapon")]
    private bool m_requiresTarget;

    [SerializeField] private GameObject m_targetSelf;
    [SerializeField] private GameObject m_targetOther;

    private float m_elapsedTime;
    private float m_cooldown;
    private GameObject m_target;
    private int m_updatedTransformCount;

    public float ElapsedTime
    {
        get => m_elapsedTime;
        set => m_elapsedTime = value;
    }

    public float Cooldown
    {
        get => m_cooldown;
        set => m_cooldown = value;
    }

    public float Delay
    {
        get => m_delay;
        set => m_delay = value;
    }

    public bool RequiresTarget
    {
        get => m_requiresTarget;
        set => m_requiresTarget = value;
    }

    [Display(88)]
    public GameObject Target => m_target;

    public bool TargettingSelf => m_target == Weapon.User.GetGameObject();

    /// <summary>
    /// Example: a rate of fire of 4 gives a cooldown of 0.25, so the trigger is ready 0.25 s after
    /// OnAttack zeroes the timer.
    /// </summary>
    public override bool IsReady => m_elapsedTime >= m_cooldown;

    protected override void OnEnable()
    {
        base.OnEnable();
        SetTarget(null);
        // Max keeps a longer pending cooldown. Example: elapsed 2, equip delay 0.5 and cooldown
        // 0.25 give 2.5, so firing waits 0.5 s.
        m_cooldown = System.Math.Max(m_cooldown, m_elapsedTime + m_equipDelay);
        m_updatedTransformCount = 0;
        // Sets the same attack duration that OnAttack later uses as its cooldown.
        Weapon.SetAnimatorFloat(AnimatorHash.AttackDuration, 1f / Weapon.Reloader.LoadedAmmo.RateOfFire);
    }

    protected override void OnDisable()
    {
        if(IsAttacking)
        {
            // Zeroing the cooldown after an interrupted attack leaves only the equip delay to wait
            // for on re-enable.
            m_cooldown = 0;
        }
        SetTarget(null);
        base.OnDisable();
    }

    protected virtual void FixedUpdate()
    {
        m_elapsedTime += Time.fixedDeltaTime;

        if(!IsAttacking && IsFiring && IsReady && !Weapon.IsReloading && Weapon.Reloader.LoadedAmmoAmount > 0)
        {
            var stats = Weapon.Reloader.LoadedAmmo;
            OnAttack(ref stats);
        }

        if(IsAttacking)
        {
            OnAttacking();
        }
   }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only whether the target is the wielder is written, not which object is targeted.
        writer.WriteBool(TargettingSelf);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        var targetSelf = reader.ReadBool();
        UpdateTargetState(targetSelf);

        // The initial state only toggles the indicator objects; the animator bool is set on later
        // updates.
        if(!initialState)
        {
            Weapon.SetAnimatorBool(AnimatorHash.SelfTarget, targetSelf);
        }
    }

    protected override void SetFiring(bool isFiring)
    {
        // With a required target, a failed hit test returns before base.SetFiring, so the request
        // is dropped. Abort is only notified when the test failed but still reported a collider.
        if(isFiring && m_requiresTarget && IsReady && !Weapon.IsReloading && Weapon.Reloader.LoadedAmmoAmount > 0)
        {
            var receiver = Weapon.Receiver;
            var ammoStats = Weapon.Reloader.LoadedAmmo;
            if(!receiver.HitTest(in ammoStats, out var hit))
            {
                SetTarget(null);
                if(hit.Collider != null)
                {
                    ammoStats = Weapon.Reloader.LoadedAmmo;
                    Weapon.NotifyAbort(ref ammoStats);
                }
                return;
            }
            else
            {
                SetTarget(hit.Root);
            }
        }
        base.SetFiring(isFiring);
    }

    protected override void OnAttack(ref AmmoStats stats)
    {
        m_elapsedTime = 0;
        m_updatedTransformCount = 0;
        m_cooldown = 1f / stats.RateOfFire;
        Weapon.SetAnimatorFloat(AnimatorHash.AttackDuration, m_cooldown);
        base.OnAttack(ref stats);
        OnAttacking();
    }

    protected virtual void OnAttacking()
    {
        if(m_requiresTarget)
        {
            var receiver = Weapon.Receiver;
            var ammoStats = Weapon.Reloader.LoadedAmmo;
            if(!receiver.HitTest(in ammoStats, out var hit))
            {
                SetTarget(null);
                m_cooldown = 0;
                IsAttacking = false;
                ammoStats = Weapon.Reloader.LoadedAmmo;
                Weapon.NotifyAttackAbort(ref ammoStats);
                return;
            }
            else
            {
                SetTarget(hit.Root);
            }
        }

        // Runs on the server only, at most twice per attack (OnAttack resets the count), from 0.05
        // s before the delay ends.
        if(NetworkServer.active && m_updatedTransformCount < 2 && m_delay - m_elapsedTime < 0.05f)
        {
            ++m_updatedTransformCount;

            // Wielder may have been culled since weapon animator uses their transforms; force an out-of-band update on the wielder's animator
            // so that the positions of the bones are accurate.
            if(Weapon.User != null && Weapon.User.Animator != null)
            {
                var oldCullingMode = Weapon.User.Animator.cullingMode;
                Weapon.User.Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                Weapon.User.Animator.Update(0.002f);
                Weapon.User.Animator.cullingMode = oldCullingMode;
            }
        }

        // If ConsumeAmmo fails, the attack ends and the elapsed time is set to the cooldown, so
        // IsReady is true at once.
        if(m_elapsedTime >= m_delay)
        {
            var ammoStats = Weapon.Reloader.LoadedAmmo;
            if(Weapon.Reloader.ConsumeAmmo(1))
            {
                OnFire(ref ammoStats);
            }
            else
            {
                IsAttacking = false;
                ElapsedTime = m_cooldown;
            }
            // The target is cleared after each fire attempt, whether or not a round was consumed.
            SetTarget(null);
        }
    }

    private void SetTarget(GameObject target)
    {
        if(m_target != target)
        {
            m_target = target;
            // Marking every dirty bit makes the next OnSerialize send the new self-target flag.
            SetDirtyBit(uint.MaxValue);
            var targetSelf = TargettingSelf;
            Weapon.SetAnimatorBool(AnimatorHash.SelfTarget, targetSelf);
            UpdateTargetState(targetSelf);
        }
    }

    /// <summary>
    /// Exactly one of the two indicators is active, and either may be unset.
    /// </summary>
    private void UpdateTargetState(bool targetSelf)
    {
        if(m_targetSelf != null)
        {
            m_targetSelf.SetActive(targetSelf);
        }

        if(m_targetOther != null)
        {
            m_targetOther.SetActive(!targetSelf);
        }
    }
}
