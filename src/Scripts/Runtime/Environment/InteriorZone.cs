/*
 * Marks an area as an interior linked to a network object, and registers itself with
 * TrackingHandler<InteriorZone> while enabled so that InteriorZoneDetector is told when it appears
 * or goes away.
 */
using UnityEngine;
using UnityEngine.Networking;

public class InteriorZone : Zone
{
    /*  PROPERTIES    */
    
    public NetworkIdentity Parent => m_parent;
    public PhysicsScene Physics => m_physics;
    
    /*  ATTRIBUTES    */
    
    [SerializeField, NotNull] private NetworkIdentity m_parent = null;
    
    private PhysicsScene m_physics = default;
    
    /*  UNITY MESSAGE METHODS    */
    
    private void Awake()
    {
        // Unity runs Awake before OnEnable, so Physics is already set when the zone registers and
        // the detector callbacks query this scene.
        m_physics = gameObject.scene.GetPhysicsScene();
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();
        TrackingHandler<InteriorZone>.AddInstance(this);
    }

    protected override void OnDisable()
    {
        TrackingHandler<InteriorZone>.RemoveInstance(this);
        base.OnDisable();
    }
}
