/*
 * Holds a character's armor as a definition plus a level from 0 to 1, turns incoming damage into
 * lost level through the definition, and keeps clients in sync. Every change goes through
 * WriteChange, whether it comes from Awake, damage, the server-only SetArmor, network
 * deserialization or a save load. WriteChange normalizes the pair, calls the equip and unequip
 * hooks, marks dirty bits and raises ArmorChangedEvent on the object's events. Effective HP is
 * MaxHP times level.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Assertions;

public class Armor : HealthFilter, IPersistentBehaviour<DataArmor>
{
	/// <summary>
	/// Dirty bits: bit 0 means only the level changed, and bit 1 means the definition must be
	/// resent.
	/// </summary>
	private const int LevelDirtyBitMask = 1;
	private const int DefinitionDirtyBitMask = 2;

	[NotNull]
	[SerializeField] private GameObjectEvents m_events;
	[SerializeField] private ArmorDefinition m_definition;
	[SerializeField] private float m_level;
	private EventInstance<ArmorChangedEvent> m_changedEvent;

	//----------------------------------------------------------------
	// Global accessors
	//----------------------------------------------------------------
	public ArmorDefinition Definition => m_definition;
	public GameObjectEvents Events => m_events;
	public float HP => m_definition ? m_definition.MaxHP * m_level : 0f;
	public float Level => m_level;

	//----------------------------------------------------------------
	// Initialization API
	//----------------------------------------------------------------
	private void Awake()
	{
		// The event handle has to be fetched before WriteChange runs, because WriteChange raises
		// it through OnChanged.
		m_changedEvent = m_events.GetEvent<ArmorChangedEvent>();
		// Equips the inspector-assigned definition; an event is raised only if clamping changed
		// the stored values.
		WriteChange(m_definition, m_level, true);
	}

	//----------------------------------------------------------------
	// NetworkBehaviour callbacks
	//----------------------------------------------------------------
	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// The level is always sent, but the definition only on the initial snapshot or when its
		// dirty bit is set. One 16-bit header carries a flag bit and the level packed into 15
		// bits.
		bool definitionDirty = initialState || (syncVarDirtyBits & DefinitionDirtyBitMask) > 0;
		var buffer = new SmallBitFieldBuffer();
		buffer.Write(definitionDirty);
		buffer.WriteUNorm(m_level, 15);
		writer.WriteUInt16((ushort)buffer.BitField.Bits);

		if (definitionDirty)
			writer.SerializeDefinition(m_definition);

		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		// Reads mirror the order in OnSerialize: the header first, then the definition only if the
		// flag says it follows.
		var buffer = new SmallBitFieldBuffer(reader.ReadUInt16());
		bool definitionDirty = buffer.Read();
		var level = buffer.ReadUNorm(15);

		// When no definition was sent, the client keeps the one it already has and updates only
		// the level.
		var definition = definitionDirty ? reader.DeserializeDefinition() as ArmorDefinition : m_definition;

		WriteChange(definition, level, initialState);
	}

	//----------------------------------------------------------------
	// Gameplay runtime API
	//----------------------------------------------------------------
	public override void OnDamage(ref DamageEvent obj)
	{
		if (m_definition != null)
		{
			// ApplyDamage returns the new level and leaves in obj whatever damage the armor did
			// not absorb.
			var newLevel = m_definition.ApplyDamage(m_level, ref obj);

			WriteChange(m_definition, newLevel, false);
		}
	}

	public void SetArmor(ArmorDefinition armor, float level)
	{
		// Only the server may change armor directly; clients receive the result through
		// OnDeserialize.
		if (!IsServer(inMethodName:"SetArmor")) return;
		WriteChange(armor, level, false);
	}

	//----------------------------------------------------------------
	// Internal runtime functions
	//----------------------------------------------------------------
	protected void WriteChange(ArmorDefinition newDefinition, float newLevel, bool initialState)
	{
		// Normalization keeps the pair either both set or empty: a level below 0.001 drops the
		// definition, and no definition forces level 0. Example: level 0.0005 with a definition
		// becomes null and 0.
		newLevel = Mathf.Clamp01(newLevel);
		if (newLevel < 1e-3f)
			newDefinition = null;
		if (newDefinition == null)
			newLevel = 0f;

		var oldDefinition = m_definition;
		var oldLevel = m_level;

		bool hasChanged = oldDefinition != newDefinition;

		// In initial state the old definition is not unequipped, yet the new one is equipped even
		// when it is unchanged.
		if (oldDefinition && !initialState && hasChanged)
			oldDefinition.OnUnequip(gameObject);

		m_definition = newDefinition;
		m_level = newLevel;

		if (newDefinition && (initialState || hasChanged))
			newDefinition.OnEquip(gameObject);

		if (hasChanged || oldLevel != newLevel)
		{
			// A definition change marks every bit so the definition is resent; a change to the
			// level alone marks only the level bit.
			SetDirtyBit(hasChanged ? uint.MaxValue : LevelDirtyBitMask);
			// Outside initial state, listeners get the real previous values; in initial state old
			// and new are the same values.
			if (!initialState)
				OnChanged(oldDefinition, oldLevel);
			else
				OnChanged(m_definition, m_level);
		}
	}

	protected virtual void OnChanged(ArmorDefinition oldDefinition, float oldLevel)
	{
		m_changedEvent.TryRaise(new ArmorChangedEvent(oldDefinition, oldLevel, m_definition, m_level));
	}

	void IPersistentBehaviourBase<DataArmor>.Save(DataArmor data)
	{
		data.Definition = m_definition;
		data.Level = m_level;
	}

	void IPersistentBehaviour<DataArmor>.Load(DataArmor data)
	{
		// A load counts as initial state, so the loaded definition is equipped and the previous
		// one is not unequipped.
		WriteChange(data.Definition, data.Level, true);
	}
}

/// <summary>
/// Before-and-after snapshot of an armor change. HP is MaxHP times level, and a null definition
/// counts as 0 HP. Example: MaxHP 100 going from level 0.6 to 0.2 gives ChangeHP of -40.
/// </summary>
public struct ArmorChangedEvent
{
	public ArmorDefinition OriginalDefinition;
	public ArmorDefinition NewDefinition;
	public float OriginalArmorLevel;
	public float NewArmorLevel;

	public float OriginalHP => OriginalDefinition ? OriginalDefinition.MaxHP * OriginalArmorLevel : 0f;
	public float NewHP => NewDefinition ? NewDefinition.MaxHP * NewArmorLevel : 0f;
	public float ChangeHP => NewHP - OriginalHP;

	public ArmorChangedEvent(ArmorDefinition originalDefinition, float originalArmorLevel, ArmorDefinition newDefinition, float newArmorLevel)
	{
		OriginalDefinition = originalDefinition;
		OriginalArmorLevel = originalArmorLevel;
		NewDefinition = newDefinition;
		NewArmorLevel = newArmorLevel;
	}
}
