/*
 * Switches a character between animated and physics-driven states: enabling the component turns on
 * ragdoll colliders, rigid bodies, joints and the listed components while toggling the others off,
 * and disabling undoes these steps in reverse order. While active, FixedUpdate periodically refits
 * the skinned mesh bounds to the ragdoll colliders. Joints broken through BreakJoint are
 * remembered by name, and the persistence hooks save body local poses and those names only while
 * enabled, then on load remove the same joints and snap rigid bodies to the restored transforms.
 */
using UnityEngine;
using Rock;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Playables;

/// <summary>
/// Ragdoll logic, this component is always driven by simulation.
/// </summary>
public class Ragdoll : PreciseColliderBase, IPersistentBehaviour<DataRagdoll>, IPersistentSaveCondition
{
	[SerializeField, Tooltip("Energy threshold for putting body into sleep")]
	private float m_bodySleepThreshold = 0.005f;

	[SerializeField, Tooltip("Solver iterations for rigid bodies")]
	private int m_bodySolverIterations = 1;

	[SerializeField, Tooltip("When enabled, ragdoll uses two sets of colliders (one for simulation and separate for ragdoll)")]
	private bool m_hasSeparateColliders = true;

	[SerializeField, Tooltip("When enabled, hit helper will use ragdoll colliders when the object is hit")]
	private bool m_hasDetailedColliders = true;

	[NotNull, SerializeField, Tooltip("Components enabled")]
	private UnityEngine.Object[] m_enabledComponents = EmptyArray<UnityEngine.Object>.Value;

	[NotNull, SerializeField, Tooltip("Components disabled, animator, character controller, capsule collider...")]
	private UnityEngine.Object[] m_disabledComponents = EmptyArray<UnityEngine.Object>.Value;

	[NotNull, SerializeField, Tooltip("Ragdoll rigid bodies, enabled with ragdoll and switched to simulated bodies")]
	private RagdollElement[] m_elements = EmptyArray<RagdollElement>.Value;

	[NotNull, SerializeField, Tooltip("Ragdoll colliders, enabled with ragdoll")]
	private Collider[] m_ragdollColliders = EmptyArray<Collider>.Value;

	[NotNull, SerializeField, Tooltip("Skinned mesh renderers to update bounds")]
	private SkinnedMeshRenderer[] m_skinnedMeshes;

	[NotNull, SerializeField]
	private Health m_health;

	public SkinnedMeshRenderer SkinnedMesh => m_skinnedMeshes.At(0);

	public Collider[] Colliders => m_ragdollColliders;

	public RagdollElement[] Elements => m_elements;

	/// <summary>
	/// Hit detection gets the ragdoll colliders only when detailed colliders are on; otherwise it
	/// gets an empty list.
	/// </summary>
	public override ArrayReader<Collider> PreciseColliders => m_hasDetailedColliders ? m_ragdollColliders : EmptyArray<Collider>.Value;

	public bool HasDetailedColliders => m_hasDetailedColliders;

	[Validate("Colliders field contains duplicate collider, Colliders must be unique")]
	protected bool ValidateCollidersUnique => m_ragdollColliders.HasUniqueElements();

	[Validate("Elements field contains duplicate element, Elements must be unique")]
	protected bool ValidateElementsUnique => m_elements.HasUniqueElements();

	private List<string> m_brokenJoints = new List<string>();

	private void OnEnable()
	{
		// Random.Range with ints excludes the upper bound, so the slot is 0 to 14; different slots
		// spread the bounds refits of many ragdolls over different physics steps.
		m_updateSlot = UnityEngine.Random.Range(0, UPDATE_RATE);
		EnableColliders(true);
		EnableBodies(true);
		// Joints are made breakable only when the character is already dead.
		EnableJoints(true, m_health.IsDead);
		EnableComponents(true);
	}

	private void OnDisable()
	{
		EnableComponents(false);
		EnableJoints(false, true);
		EnableBodies(false);
		EnableColliders(false);
	}

	private const int UPDATE_RATE = 15;

	private int m_updateSlot;
	private int m_updateCount;

	private void FixedUpdate()
	{
		// Runs once every 15 fixed steps, on the step whose count modulo 15 equals this ragdoll's
		// slot; with slot 3 that is counts 3, 18, 33 and so on.
		if (m_updateSlot == (m_updateCount++) % UPDATE_RATE && m_skinnedMeshes.Length != 0)
		{
			Bounds localBounds = BoundsExtensions.Empty;
			bool anyBounds = false;
			// Bounds are built in the first renderer's root bone space because
			// SkinnedMeshRenderer.localBounds is expressed relative to its root bone.
			Matrix4x4 worldToLocal = m_skinnedMeshes[0].rootBone.worldToLocalMatrix;

			foreach (var collider in Colliders)
			{
				if (collider.enabled && collider.gameObject.activeInHierarchy)
				{
					localBounds = localBounds.Encapsulate(collider.bounds, worldToLocal);
					anyBounds = true;
				}
			}

			foreach (var renderer in m_skinnedMeshes)
			{
				// Renderers are hidden when no enabled, active collider contributed bounds.
				renderer.enabled = anyBounds;
			}

			if (anyBounds)
			{
				var existingBounds = m_skinnedMeshes[0].localBounds;
				var newBounds = localBounds;
				newBounds.extents *= 1.15f;

				// New bounds are written only when the current ones no longer contain the tight
				// collider bounds or have grown well past the padded size, so small motion does
				// not reassign them on every check while a settled body lets them shrink.
				if (!existingBounds.Contains(localBounds) || existingBounds.extents.Volume() > newBounds.extents.Volume() * 1.15f)
				{
					foreach (var renderer in m_skinnedMeshes)
					{
						renderer.localBounds = newBounds;
					}
				}
			}
		}
	}

    public void BreakJoint(Joint joint)
    {
        // The name is stored so Save can persist it and Load can remove the same joint again.
        m_brokenJoints.Add(joint.name);
        Destroy(joint);
    }
    
    private void EnableBodies(bool enable)
	{
		foreach (var element in m_elements)
		{
			element.EnableBody(enable);
			if (element.Body != null)
			{
				element.Body.sleepThreshold = m_bodySleepThreshold;
				element.Body.solverIterations = m_bodySolverIterations;
			}
        }
	}

	private void EnableJoints(bool enable, bool breakable)
	{
		foreach (var element in m_elements)
		{
			element.EnableJoint(enable, breakable);
		}
	}

	private void EnableColliders(bool enable)
	{
		// With a single shared set of colliders, nothing is toggled here.
		if (m_hasSeparateColliders)
		{
			foreach (var collider in m_ragdollColliders)
			{
				collider.enabled = enable;
			}
		}
	}

	private void EnableComponents(bool enable)
	{
		((ReadOnlySpan<UnityEngine.Object>)m_disabledComponents).SetActive(!enable);
		((ReadOnlySpan<UnityEngine.Object>)m_enabledComponents).SetActive(enable);
	}

    bool IPersistentSaveCondition.ShouldSave()
    {
        return enabled;
    }

    void IPersistentBehaviourBase<DataRagdoll>.Save(DataRagdoll data)
    {
        foreach (var element in m_elements)
        {
            // Poses are keyed by element name, so elements sharing a name overwrite each other.
            data.Bodies[element.name] = new QTransform(element.transform.localPosition, element.transform.localRotation);
        }
        data.BrokenJoints.AddRange(m_brokenJoints);
    }

    void IPersistentBehaviour<DataRagdoll>.Load(DataRagdoll data)
    {
        if (data.BrokenJoints != null)
        {
            foreach (var element in m_elements)
            {
                if (element.Joint != null && data.BrokenJoints.Contains(element.name))
                {
                    m_brokenJoints.Add(element.name);
                    // DestroyImmediate removes the joint at once, before the bodies are
                    // repositioned below, whereas Destroy would wait until the end of the frame.
                    DestroyImmediate(element.Joint);
                }
            }
        }

        if (data.Bodies != null)
        {
            foreach (var element in m_elements)
            {
                if (data.Bodies.TryGetValue(element.name, out var transform))
                {
                    element.transform.localPosition = transform.Position;
                    element.transform.localRotation = transform.Orientation;
                }
            }
        }

        // Rigid bodies are moved to match their transforms so the simulation starts from the
        // restored pose.
        foreach (var element in m_elements)
        {
            if (element.Body != null)
            {
                element.Body.position = element.transform.position;
                element.Body.rotation = element.transform.rotation;
            }
        }
    }
}
