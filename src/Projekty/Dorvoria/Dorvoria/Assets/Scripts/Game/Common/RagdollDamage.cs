using System.Collections;
using UnityEngine;

/// <summary>
/// Ragdoll script that reacts on player getting hit by damage, it decides the outcome of ragdoll, either continued simulation unnchanged by splitting off some limbs as a result of bullet damage,
/// which results in separating of joints which makes the joint separate into component, or despawning of the ragdoll.
/// </summary>
public class RagdollDamage : MonoBehaviour, IHitTarget
{
    /// <summary>
    /// The minimum damage required to trigger joint separation.
    /// </summary>
    [Tooltip("Minimum damage required to trigger joint separation")]
    public float DamageThreshold = 5;

    /// <summary>
    /// Any damage higher than this will despawn ragdoll immediatelly
    /// </summary>
    [Tooltip("Any damage higher than this will despawn ragdoll immediatelly")]
    public float DespawnDamageThreshold = 1000;

    /// <summary>
    /// Impulse given to part when it's separated
    /// </summary>
    [Tooltip("Impulse given to part when it's separated")]
    public float Impulse = 100;
    /// <summary>
    /// Chance to separate all joints on death
    /// </summary>
    [Range(0, 1)]
    [Tooltip("Chance to separate all joints on death")]
    public float DesintegrationChance = 0.1f;
    /// <summary>
    /// Minimum joints broken on death
    /// </summary>
    [Tooltip("Minimum joints broken on death")]
    public float MinJointBreak = 1;
    /// <summary>
    /// Maximum joints broken on death
    /// </summary>
    [Tooltip("Maximum joints broken on death")]
    public float MaxJointBreak = 3;

    /// <summary>
    /// Reference to ragdoll
    /// </summary>
    [NotNull]
    public Ragdoll Ragdoll;
    /// <summary>
    /// Reference to health
    /// </summary>
    [NotNull]
    public Health Health;

    [SerializeField]
    [NotNull]
    private GameObjectEvents m_events = null;

    private Vector3 m_lastHit;
    private Vector3 m_lastHitNormal;

    private EventSubscriber<DamageEvent> m_damage;
    private EventSubscriber<DeathEvent> m_death;

    private void Awake()
    {
        m_damage.Init(m_events, OnDamage);
        m_death.Init(m_events, OnDeath);
    }

    /// <inheritdoc />
    protected void OnEnable()
    {
        m_damage.Subscribe(0);
        m_death.Subscribe();
    }

    /// <inheritdoc />
    protected void OnDisable()
    {
        m_damage.Unsubscribe();
        m_death.Unsubscribe();
    }

    private void OnDeath(DeathEvent obj)
    {
        StartCoroutine(BreakJointDelay());
    }

    private void OnDamage(DamageEvent obj)
    {
        if (!Health.IsDead) // Add damage only after ragdoll
            return;

        m_lastHit = obj.HitPoint;
        m_lastHitNormal = obj.HitNormal;

        if (!Ragdoll.enabled)
            return;

        if (obj.Damage >= DespawnDamageThreshold)
            Destroy(gameObject);
        else if (obj.Damage >= DamageThreshold)
        {
            OnHit(obj.HitPoint, obj.HitNormal, obj.DamageType == DamageType.Melee);
        }
    }

    private IEnumerator BreakJointDelay() //Wail for death animation to start , so the ragdoll doesn't get broken by animation being started
    {
        yield return null;
        yield return null;

        //Decide if the object's limbs should be broken off on death
        if (Random.value < DesintegrationChance)
        {
            foreach (var element in Ragdoll.Elements)
            {
                if (element != null && element.Joint != null)
                    Ragdoll.BreakJoint(element.Joint);
            }
        }
        else
        {
            var count = Mathf.RoundToInt(Random.Range(MinJointBreak, MaxJointBreak));

            if (count > 0)
                OnHit(m_lastHit, m_lastHitNormal, false);

            for (int i = 1; i < count; i++)
            { 
                var el = Ragdoll.Elements[Random.Range(0, Ragdoll.Elements.Length - 1)];

                if (el != null && el.Joint != null)
                {
                    el.Joint.transform.SetParent(Ragdoll.transform);
                    Ragdoll.BreakJoint(el.Joint);
                }
            }
        }
    }

    void OnHit(Vector3 hitPoint, Vector3 hitNormal, bool destroyParts)
    {
        var collider = Ragdoll.Colliders.ClosestTo(hitPoint, s => s.enabled && s.gameObject.activeInHierarchy);

        if (collider != null)
        {
            if (collider.TryGetComponentSafe(out Joint joint) || (bool)(joint = collider.GetComponentInChildren<Joint>()))
            {
                joint.breakForce = 0.01f;
                joint.breakTorque = 0.01f;

                if (collider.attachedRigidbody != null)
                    collider.attachedRigidbody.AddForceAtPosition(-hitNormal * Impulse, hitPoint, ForceMode.Impulse);

                joint.transform.SetParent(Ragdoll.transform);
                Ragdoll.BreakJoint(joint);
            }
            else if (destroyParts)
            {
                // Shrink object
                if (Ragdoll.SkinnedMesh != null && collider.transform == Ragdoll.SkinnedMesh.rootBone) //If hit object is  root object just freeze it
                {
                    collider.attachedRigidbody.isKinematic = true;
                }
                else
                {
                    collider.transform.localScale = Vector3.zero;
                }
            }
            else if (collider.attachedRigidbody != null)
                collider.attachedRigidbody.AddForceAtPosition(-hitNormal * Impulse, hitPoint, ForceMode.Impulse);
        }
    }
}
