/*
 * Shared core of every projectile. Init stores who fired what with which stats and makes the
 * projectile live; subclasses then move it, count m_distanceTraveled and end it through OnHit or
 * SetDead. OnHit passes one HitData through the hit handlers in order and then kills the
 * projectile. SetDead switches off the live-only behaviours and effects and, on the server, sends
 * an RPC so clients do the same. A dead instance waits in FixedUpdate until its effects stop
 * playing before its pooled prefab is stopped. Only live projectiles are saved, and Load rebuilds
 * one through Init before spawning it.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

    /// <summary>
    /// Base class for projectiles. Projectile has a number of hit handlers (damage, explosions, things like that)
    /// Currently implemented projectiles: PhysicalProjectile and RaycastProjectile.
    /// <see cref="WeaponHitHandler"/>
    /// <see cref="PhysicalProjectile"/>
    /// <see cref="RaycastProjectile"/>
    /// </summary>
    public abstract class Projectile : NetworkBehaviour, IPersistentSaveCondition
    {

        [NotNull, SerializeField, Tooltip("Hit handlers deal direct damage, spawn explosions")] 
        private WeaponHitHandler[] m_hitHandlers = EmptyArray<WeaponHitHandler>.Value;
        
        [NotNull, SerializeField] private PooledPrefab m_pooledPrefab;
        [NotNull, SerializeField] private ProjectileEffects m_effects;
        [SerializeField] private Team m_team;
        
        [SerializeField, Tooltip("Effects are enabled when projectile travels more than this distance")]
        [FormerlySerializedAs("m_visualDistance")]
        private float m_effectDistance;
        [NotNull, SerializeField, Tooltip("Components enabled when projectile is live")]
        private Behaviour[] m_alive = EmptyArray<Behaviour>.Value;

        private bool m_isLive;
        protected ToolUser m_source;
        protected Weapon m_weapon;
        protected Transform m_ignoreRoot;
        protected HitStats m_stats;
        protected float m_gravityFactor;
        protected int m_index;
        protected int m_burstIndex;
        protected Vector3 m_direction;
        protected float m_distanceTraveled;

        [Validate("There should be at least one hit handler")]
        protected bool HasHitHandlers => m_hitHandlers != null && m_hitHandlers.Length > 0;
        [Validate("Projectile must be PooledPrefab")]
        protected bool HasPooledPrefab => TryGetComponent(out PooledPrefab _);
        [Validate("Projectile must have ExposedPrefab component")]
        protected bool HasExposedPrefab => TryGetComponent(out ExposedPrefab _);
        /// <summary>
        /// Passes when a Team is assigned or when the object has no Team component at all.
        /// </summary>
        [Validate("Target component is present, but not assigned")]
        protected bool IsTeamAssigned => m_team != null || !TryGetComponent(out Team _);

        public ToolUser Source => m_source;
        public Weapon Weapon => m_weapon;
        public Transform IgnoreRoot => m_ignoreRoot;
        public HitStats Stats => m_stats;
        public int Index => m_index;
        public int BurstIndex => m_burstIndex;
        public float DistanceTraveled => m_distanceTraveled;
        public Vector3 Direction => m_direction;
        public ProjectileEffects Effects => m_effects;
        public PooledPrefab Pooled => m_pooledPrefab;
        
        [Display(125, Order = -100)] public bool IsLive => m_isLive;

        [Display(131, Order = -101)] public float TravelDistance => m_distanceTraveled;

        protected virtual void OnDisable()
        {
            // Disabling also takes the object off the network and marks it dead, so a pooled
            // instance is not left live.
            NetworkServer.UnSpawn(gameObject);
            SetLive(false);
        }

        protected virtual void FixedUpdate()
        {
            if (m_isLive)
            {
                UpdateVisual();
            }
            else
            {
                // Once dead, the instance stays out of the pool until its particles and trail
                // finish, then Stop is called on the pooled prefab.
                if (!m_effects.IsPlaying)
                {
                    m_pooledPrefab.Stop();
                }
            }
        }

        [Button(ButtonFlags.EditMode), UsedImplicitly]
        private void AssignedPrefab()
        {
            TryGetComponent(out m_pooledPrefab); 
            EditorUtils.SetDirty(this);
        }
        
        /// <summary>
        /// Clients run SetDead on receipt; the m_isLive check in SetDead keeps a host or a repeated
        /// call from sending the RPC again.
        /// </summary>
        private static RpcCall<Projectile> m_projectileDead = new RpcCall<Projectile>(((comp, data) => comp.SetDead()), true);

        public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
        {
            // An observer that already sees the projectile keeps it; new observers are added only
            // while it is live.
            return currentlyVisible || m_isLive;
        }


        public virtual void Init(ToolUser source, Weapon weapon, Transform ignoreRoot, in HitStats stats, float gravityFactor, int burstIndex, int projectileIndex, Vector3 velocity, Vector3 angularVelocity)
        {
            m_source = source;
            m_weapon = weapon;
            m_ignoreRoot = ignoreRoot;
            m_stats = stats;
            m_gravityFactor = gravityFactor;
            m_index = projectileIndex;
            m_burstIndex = burstIndex;
            m_direction = velocity.normalized;
            m_distanceTraveled = 0.0f;
            // Needs a non-null source whenever a Team component is assigned.
            if (m_team != null)
            { 
                m_team.SetTeam(source.GetSelfTarget().Team); 
            }
            
            // Last, so live-only behaviours and effects switch on with all state already set.
            SetLive(true);
        }

        public virtual bool Aim(in AmmoStats stats, Vector3 origin, Transform target, Vector3 targetOffset, out Vector3 direction)
        {
            Vector3 targetPos = target != null ? target.TransformPoint(targetOffset) : targetOffset;
            // Straight line with no gravity; always reports success.
            direction = Vector3.Normalize(targetPos - origin);
            return true;
        }

        public virtual bool HitTest(in AmmoStats stats, Ray aimingRay, Transform hitIgnoreRoot, out float distance, out Contact result)
        {
            return HitHelper.RaycastHit(aimingRay, stats.Range, hitIgnoreRoot, false, out distance, out result);
        }

        public void OnHit(in Contact contact)
        {
            // Hits arriving after death are ignored.
            if (m_isLive)
            {
                HandleHits(contact);
                SetDead();
            }
        }

        public void SetDead()
        {
            if (m_isLive)
            {
                // Marking dead locally first makes the m_isLive check reject the echoed RPC and
                // any repeat call.
                SetLive(false);
                
                if (NetworkServer.active)
                {
                    m_projectileDead.CallRpc(this);
                }
            }
        }

        private void HandleHits(in Contact contact)
        {
            // One HitData is built per hit and passed by reference, so changes a handler makes are
            // seen by the handlers after it.
            HitData hitData = new HitData(m_source, m_weapon, m_stats, contact, m_direction, m_distanceTraveled, m_index);
            foreach (WeaponHitHandler handler in m_hitHandlers)
            {
                // If hit is handled, stop processing
                if (handler.Handle(ref hitData))
                {
                    break;
                }
            }
        }

        protected virtual void SetLive(bool isLive)
        {
            m_isLive = isLive;
            foreach (Behaviour behaviour in m_alive)
            {
                behaviour.enabled = isLive;
            }
            // Refreshes the effects at once rather than waiting for the next FixedUpdate.
            UpdateVisual();
        }

        protected void UpdateVisual()
        {
            // Effects show only while live and past m_effectDistance; with a distance of 2 and 1.5
            // units per step, they turn on at the second step (3 units).
            m_effects.enabled = m_isLive && m_distanceTraveled >= m_effectDistance;
        }
        
        /// <summary>
        /// Dead projectiles waiting in the pool are left out of saves.
        /// </summary>
        bool IPersistentSaveCondition.ShouldSave() => IsLive;

        protected void Save(DataProjectile data)
        {
            data.Stats = m_stats;
            data.GravityFactor = m_gravityFactor;
            // Source must be non-null here, since its reference is saved.
            data.Source = Source.SaveReference();
            data.DistanceTraveled = m_distanceTraveled;
        }

        protected void Load(DataProjectile data)
        {
            ToolUser source = data.Source.LoadReference<ToolUser>();
            
            // The weapon is not saved, so a restored projectile has a null Weapon, burst and index
            // 0, and ignores hits on its source's own hierarchy. Init is virtual, so the subclass
            // version applies the saved velocities.
            Init(source, null, source.transform, in data.Stats, data.GravityFactor, 0, 0, data.LinearVelocity, data.AngularVelocity);
            // Set after Init, which resets the distance to zero.
            m_distanceTraveled = data.DistanceTraveled;

            // Spawned only after all state is set, so clients receive the restored values in the
            // initial serialization.
            NetworkServer.Spawn(netIdentity);
        }

    }
