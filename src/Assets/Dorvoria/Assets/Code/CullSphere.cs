/*
 * Switches registered CullDistanceBehaviour instances on and off from a single Unity CullingGroup
 * sphere placed at this transform plus an offset. The group reports which distance band the sphere
 * is in relative to the active camera. OnStateChanged stores that band and flips only the buckets
 * between the old and new band. A behaviour in bucket b counts as in distance while the current
 * band is at most b. Register and Unregister move behaviours in and out of buckets, and Register
 * applies the current band only while the group exists. OnEnable builds the group and pushes the
 * current state to every bucket, and OnDisable disposes the group.
 */
using System.Collections.Generic;
using UnityEngine;

public class CullSphere : MonoBehaviour
{
    [SerializeField]
    float m_radius = 10;

    [SerializeField]
    Vector3 m_offset = Vector3.zero;

    BoundingSphere[] m_spheres;
    CullingGroup m_group;
    /// <summary>
    /// One bucket per band index the group can report; sized to the distance count plus one so the
    /// index beyond the last distance also has a bucket.
    /// </summary>
    HashSet<CullDistanceBehaviour>[] m_bandBehaviours;
    /// <summary>
    /// Starts at 0, so every bucket counts as in distance until the first state change arrives.
    /// </summary>
    int m_currentBand;
    static readonly float[] m_bands = { 0, 20, 50, 100 };

    /// <summary>Gets current distance band</summary>
    [Display]
    public CullBand CurrentBand => (CullBand)m_currentBand;

    /// <summary>Initializes a new instance of the CullSphere class</summary>
    public CullSphere()
    {
        m_spheres = new BoundingSphere[1];
        m_bandBehaviours = new HashSet<CullDistanceBehaviour>[m_bands.Length + 1];

        for (int i = 0; i < m_bandBehaviours.Length; i++)
        {
            m_bandBehaviours[i] = new HashSet<CullDistanceBehaviour>();
        }
    }

    /// <summary>Awake is called when the script instance is being loaded</summary>
    private void Awake()
    {
        m_spheres[0] = new BoundingSphere(transform.TransformPoint(m_offset), m_radius);
    }

    private void OnEnable()
    {
        m_group = new CullingGroup();
        m_group.SetBoundingSpheres(m_spheres);
        m_group.SetBoundingSphereCount(1);
        m_group.SetBoundingDistances(m_bands);
        m_group.enabled = true;
        m_group.onStateChanged += OnStateChanged;

        for (int i = 0; i < m_bandBehaviours.Length; i++)
        {
            // Bucket i is in distance when the current band is at most i; for example, current
            // band 2 turns buckets 0 and 1 off and buckets 2 to 4 on.
            SetInDistance(i, m_currentBand <= i);
        }
    }

    private void OnDisable()
    {
        m_group.Dispose();
        m_group = null;
    }

    /// <summary>Update is called every frame, if the MonoBehaviour is enabled</summary>
    private void Update()
    {
        // The group was given this same array, so writing the position in place moves the tracked
        // sphere without calling SetBoundingSpheres again.
        m_spheres[0].position = transform.TransformPoint(m_offset);

        var activeCamera = CameraPriority.Active?.Camera;
        if (m_group.targetCamera != activeCamera)
        {
            m_group.targetCamera = activeCamera;
            if (activeCamera != null)
            {
                m_group.SetDistanceReferencePoint(activeCamera.transform);
            }
        }
    }

    /// <summary>OnDrawGizmosSelected is called when the MonoBehaviour will be drawn as a gizmo on the Scene view only if its GameObject is selected</summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(m_offset, m_radius);
    }

    /// <summary>Registers provided behaviour to distance culling</summary>
    public void Register(CullDistanceBehaviour behaviour)
    {
        // Out-of-range band values land in the first or last bucket; Unregister clamps the same
        // way, so it looks in the same bucket.
        var band = Mathf.Clamp((int)behaviour.Band, 0, m_bandBehaviours.Length - 1);
        m_bandBehaviours[band].Add(behaviour);
        if (m_group != null)
        {
            behaviour.SetInDistance(m_currentBand <= band);
        }
    }

    /// <summary>Unregisters provided behaviour from distance culling</summary>
    public bool Unregister(CullDistanceBehaviour behaviour)
    {
        var band = Mathf.Clamp((int)behaviour.Band, 0, m_bandBehaviours.Length - 1);
        return m_bandBehaviours[band].Remove(behaviour);
    }

    void OnStateChanged(CullingGroupEvent sphere)
    {
        m_currentBand = sphere.currentDistance;
        // Moving from band 1 to band 3 turns buckets 1 and 2 off, and moving back from 3 to 1
        // turns them on; only one of the two loops runs per event.
        for (int i = sphere.previousDistance; i < sphere.currentDistance; i++)
        {
            SetInDistance(i, false);
        }
        for (int i = sphere.currentDistance; i < sphere.previousDistance; i++)
        {
            SetInDistance(i, true);
        }
    }

    void SetInDistance(int bandIndex, bool isInDistance)
    {
        foreach (var behavior in m_bandBehaviours[bandIndex])
        {
            behavior.SetInDistance(isInDistance);
        }
    }
}
