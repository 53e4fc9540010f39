/*
 * Shows the equipped armor on a skinned mesh, either the character body or the hands, and hides
 * listed objects while armor is worn. Subclasses supply the Armor. On enable the component
 * subscribes to that armor's change and skeleton events and applies the current state. An armor
 * change swaps the skin and picks damaged materials when the level is below the definition's
 * threshold. A skeleton change reapplies the current skin.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public abstract class ArmorSkin : MonoBehaviour
{
	[NotNull]
	[SerializeField] private SkinnedMeshRenderer m_armorSkin;

	[NotNull]
	[SerializeField] private Animator m_animator;

	[SerializeField, Tooltip("True for character armor, false for hands armor")] private bool m_isCharacter = true;

	[NotNull]
	[SerializeField, Tooltip("Objects disabled when armor is equipped")] private GameObject[] m_disable = EmptyArray<GameObject>.Value;

	private EventCachedSubscriber<ArmorChangedEvent> m_armorChanged;
	private EventCachedSubscriber<SkeletonChangedEvent> m_skeletonChanged;

	private ArmorDefinition m_current;
	private bool m_isDamaged;

	protected abstract Armor GetArmor();

	public SkinnedMeshRenderer Skin => m_armorSkin;
	public Animator Animator => m_animator;
	public bool IsCharacter => m_isCharacter;

	protected virtual void Reset()
	{
		m_armorSkin = GetComponentInParent<SkinnedMeshRenderer>();
		m_animator = GetComponentInParent<Animator>();
	}

	protected virtual void Awake()
	{
		// Subscribers are built once here and bound to a particular Armor's events on each enable.
		m_armorChanged = new EventCachedSubscriber<ArmorChangedEvent>(
			(ArmorChangedEvent args) => { SetArmor(args.NewDefinition, args.NewArmorLevel); }
		);

		m_skeletonChanged = new EventCachedSubscriber<SkeletonChangedEvent>(
			(SkeletonChangedEvent args) => { SetArmor(m_current, m_isDamaged, true); }
		);
	}

	protected virtual void OnEnable()
	{
		Armor armor = GetArmor();
		if (armor != null)
		{
			m_armorChanged.Subscribe(armor.Events);
			m_skeletonChanged.Subscribe(armor.Events);
			SetArmor(armor.Definition, armor.Level);
		}
	}

	protected virtual void OnDisable()
	{
		m_armorChanged.Unsubscribe();
		m_skeletonChanged.Unsubscribe();
		// Disabling removes the skin and reactivates the objects that armor hides.
		SetArmor(null, 0f);
	}

	private void SetArmor(ArmorDefinition newDefinition, float armorLevel)
	{
		// Armor counts as damaged when its level is below DamageThreshold. Example: threshold 0.3
		// with level 0.25 selects damaged materials; with the default threshold of 0, no level
		// counts as damaged.
		SetArmor(
			newDefinition,
			(newDefinition != null) && armorLevel < newDefinition.DamageThreshold,
			false);
	}

	private void SetArmor(ArmorDefinition newDefinition, bool isDamaged, bool forceApply)
	{
		// A new definition or a forced apply rebuilds the skin; otherwise only a change in damaged
		// state swaps materials.
		if (m_current != newDefinition || forceApply)
		{
			m_current = newDefinition;
			if (m_current != null)
			{
				GetSkin(out var skin, out Material[] damagedMaterials);

				skin.Skin.ApplyTo(m_armorSkin, m_animator);

				m_isDamaged = isDamaged;
				// Falls back to the normal materials when the definition has no damaged set.
				m_armorSkin.sharedMaterials = ((m_isDamaged && damagedMaterials.Length > 0) ? damagedMaterials : skin.Materials);

				EnableArmor(true);
			}
			else
			{
				EnableArmor(false);
			}
		}
		else if (m_current != null && m_isDamaged != isDamaged)
		{
			m_isDamaged = isDamaged;

			GetSkin(out var skin, out Material[] damagedMaterials);
			// Without damaged materials, the normal set already showing stays in place.
			if (damagedMaterials.Length > 0)
				m_armorSkin.sharedMaterials = (m_isDamaged ? damagedMaterials : skin.Materials);
		}
	}

	private void GetSkin(out SkinnedMeshExtra skin, out Material[] damagedMaterials)
	{
		// m_current must be non-null here; IsCharacter picks the body assets or the hands assets.
		if (IsCharacter)
		{
			skin = m_current.CharacterSkin;
			damagedMaterials = m_current.DamagedCharacterMaterials;
		}
		else
		{
			skin = m_current.HandsSkin;
			damagedMaterials = m_current.DamagedHandsMaterials;
		}
	}

	private void EnableArmor(bool enable)
	{
		m_armorSkin.enabled = enable;
		foreach (GameObject go in m_disable)
		{
			go.SetActive(!enable);
		}
	}
}
