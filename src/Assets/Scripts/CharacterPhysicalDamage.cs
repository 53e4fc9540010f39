/*
 * Damages a character whose capsule is pushed into physical objects. After each movement step of
 * the CharacterActuator it overlaps the capsule with colliders on allowed layers and keeps the
 * deepest penetration. It then counts consecutive steps past two depths: a damage depth that deals
 * per-second damage scaled by max HP, and a kill depth that deals a fixed 1000000 damage. Both are
 * raised as DamageEvents on this object. Doors that are animating closed while overlapping the
 * capsule are reopened.
 */
using UnityEngine;

public class CharacterPhysicalDamage : MonoBehaviour
{
    [NotNull] [SerializeField] private CharacterActuator m_actuator;
    [NotNull] [SerializeField] [Tooltip("Collider used to check penetrations")] private CapsuleCollider m_collider;
    [NotNull] [SerializeField] private InteriorBehaviour m_interiorBehaviour;
    [NotNull] [SerializeField] [Tooltip("Health object to get max HP from")] private Health m_health;
    [SerializeField] [Tooltip("Minimum penetration to receive damage")] private float m_damagePenetration = 0.1f;
    [SerializeField] [Tooltip("Damage received per second as fraction of max health")] private float m_damageRatioPerSecond = 1.0f;
    [SerializeField] [Tooltip("Number of frames with damage penetration to start dealing damage")] private float m_damageFrameCount = 5;
    [SerializeField] [Tooltip("Penetration which kills")] private float m_killPenetration = 0.25f;
    [SerializeField] [Tooltip("Number of frames with kill penetration to perform kill")] private int m_killFrameCount = 30;
    [SerializeField] [Tooltip("Layers of objects which can deal damage to player")]
    private LayerMask m_layers = Layers.MaskPhysicalObject;

    private System.Action m_afterMovement;
    private PhysicsScene m_scene;
    private int m_damageCounter;
    private int m_killCounter;

    private void Awake()
    {
        // Cached once so the same delegate instance is added in OnEnable and removed in OnDisable.
        m_afterMovement = AfterMovement;
    }

    private void Reset()
    {
        m_actuator = GetComponent<CharacterActuator>();
        m_collider = GetComponent<CapsuleCollider>();
        m_health = GetComponent<Health>();
    }

    private void OnEnable()
    {
        // Queries run against the physics scene of the scene this object belongs to.
        m_scene = gameObject.scene.GetPhysicsScene();
        m_actuator.AfterMovement += m_afterMovement;
    }

    private void OnDisable()
    {
        m_actuator.AfterMovement -= m_afterMovement;
    }

    private void AfterMovement()
    {
        // Dead or inside characters take no damage, and both counters keep their values across
        // these skipped steps.
        if (m_health.IsDead ||
            m_interiorBehaviour.IsInside)
        {
            return;
        }

        m_collider.GetPoints(out Vector3 p1, out Vector3 p2);
        Collider penetratingCollider = null;
        Vector3 penetrationDirection = default;
        float maxPenetrationDistance = 0.0f;

        // Builds a mask of every layer that this object's layer collides with in the layer
        // collision matrix, then intersects it with m_layers in the query.
        int layer = gameObject.layer;
        int layerMask = 0;
        for (int i = 0; i < 32; ++i)
        {
            if (!Physics.GetIgnoreLayerCollision(layer, i))
            {
                layerMask |= 1 << i;
            }
        }

        using (var colliders = m_scene.OverlapCapsule(p1, p2, m_collider.radius,
                   16, (int) m_layers & layerMask, QueryTriggerInteraction.Ignore))
        {
            foreach (var collider in colliders)
            {
                // Skips the character's own collider and any pair whose collision is ignored.
                if (ReferenceEquals(collider.gameObject, m_collider.gameObject) == false &&
                    Physics.GetIgnoreCollision(collider, m_collider) == false)
                {
                    if (Physics.ComputePenetration(m_collider, m_collider.transform.position, m_collider.transform.rotation,
                            collider, collider.transform.position, collider.transform.rotation, out Vector3 direction,
                            out float distance))
                    {
                        // Only the deepest penetration is kept, and its collider becomes the
                        // damage source.
                        if (distance > maxPenetrationDistance)
                        {
                            maxPenetrationDistance = distance;
                            penetrationDirection = direction;
                            penetratingCollider = collider;
                        }
                        // Open pushing doors
                        if (collider.gameObject.TryGetComponentInParent<DoorUseAnimation>(out var doorUseAnimation) &&
                            doorUseAnimation.CanOpen &&
                            doorUseAnimation.IsAnimating &&
                            doorUseAnimation.TargetState == false)
                        {
                            doorUseAnimation.Open(true, false);
                        }
                    }
                }
            }
        }

        // penetratingCollider is set whenever the depth exceeds zero, so with non-negative
        // thresholds it is non-null inside these branches.
        if (maxPenetrationDistance > m_damagePenetration)
        {
            // Damage starts only after the depth has stayed over the threshold for more than
            // m_damageFrameCount consecutive steps: with 5, the sixth step is the first to deal
            // damage. Each damaging step deals ratio × deltaTime × MaxHP, e.g. 1 × 0.02 × 100 = 2
            // HP.
            if(++m_damageCounter > m_damageFrameCount)
            {
                float damage = m_damageRatioPerSecond * Time.deltaTime * m_health.MaxHP;
                // The hit direction is the negated separation direction from ComputePenetration.
                gameObject.Raise(new DamageEvent(damage, DamageType.Physical, penetratingCollider.transform.position,
                    -penetrationDirection, penetratingCollider.gameObject));
            }
        }
        else
        {
            m_damageCounter = 0;
        }

        if (maxPenetrationDistance > m_killPenetration)
        {
            // Uses >= unlike the damage counter, so with 30 the kill is raised on the 30th
            // consecutive step and again on every later step while the depth stays.
            if (++m_killCounter >= m_killFrameCount)
            {
                gameObject.Raise(new DamageEvent(1000000.0f, DamageType.Physical, penetratingCollider.transform.position,
                    -penetrationDirection, penetratingCollider.gameObject));
            }
        }
        else
        {
            m_killCounter = 0;
        }
    }
}
