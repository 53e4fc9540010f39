/*
 * Base for ore deposits that the island regenerates: it holds a yield, syncs it over the network,
 * limits which connections see it and saves it. Respawn rolls a new yield from the deposit
 * definition and Clear sets it to zero. Both go through Spawn, which clamps the value, rebuilds
 * observers when the deposit turns empty or non-empty, and raises DepositChanged. Awake registers
 * the instance with TrackingHandler and OnDestroy unregisters it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public abstract class DepositLocation : RegenerationLocation, IDeposit, IPersistentBehaviour<DataOreDepositLocation>, IPersistentSaveCondition
{
	public float SyncDistance
	{
		get => m_syncVisibilityDistance;
		protected set => m_syncVisibilityDistance = value;
	}

	[Display(31)]
	public ItemDefinition Ore => m_ore;

	[Display(37)]
	public int Yield
	{
		get => m_yield;
		set
		{
			// Writing the current value does nothing; any other value goes through Spawn, so a
			// negative value becomes 0.
			if (m_yield != value)
			{
				Spawn(value);
			}
		}
	}

	public bool ContainsOre => m_yield > 0;
	public DepositDefinition Definition => m_definition;

	public GUID SceneId => (m_sceneId != null) ? m_sceneId.Id : default;
	public Vector3 SpawnPosition => m_spawnPosition;
	float IDeposit.MiningSpeed => 1.0f;

	public event Action<DepositLocation> DepositChanged;

	[NotNull]
	[SerializeField]
	private SceneObjectIdentifier m_sceneId;
	[NotNull]
	[SerializeField, FormerlySerializedAs("m_oreItem")]
	private ItemDefinition m_ore;
	[NotNull]
	[SerializeField, Tooltip("Definition which defines spawning parameters")]
	private DepositDefinition m_definition;
	private Vector3 m_spawnPosition;
	private int m_yield;
	private float m_syncVisibilityDistance = 150.0f;
	
	protected override void Reset()
	{
		base.Reset();
		TryGetComponent(out m_sceneId);
	}

	protected virtual void Awake()
	{
		m_yield = 0;
		m_spawnPosition = transform.position;
		OnDepositChanged();

		TrackingHandler<DepositLocation>.AddInstance(this);
	}

	protected virtual void OnDestroy()
	{
		TrackingHandler<DepositLocation>.RemoveInstance(this);
	}

	/// <summary>
	/// Only the yield is sent. Spawn keeps it at 0 or more, so the cast to uint does not wrap.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		writer.WritePackedUInt32((uint)m_yield);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		m_yield = (int)reader.ReadPackedUInt32();
		OnDepositChanged();
	}

	/// <summary>
	/// Empty deposits are hidden from every client. A client that already sees the deposit keeps it
	/// until it is past the sync distance plus the hysteresis margin, so visibility does not
	/// flicker at the edge.
	/// </summary>
	public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
	{
		if (m_yield > 0)
		{
			return conn.IsWithinDistance(transform, m_syncVisibilityDistance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0));
		}
		return false;
	}

	public void Spawn(int yield)
	{
		bool wasVisible = ContainsOre;
		m_yield = Math.Max(yield, 0);
		// Observers are rebuilt only when the deposit crosses between empty and non-empty, because
		// OnCheckObserver changes its answer on that, apart from distance.
		if (wasVisible != ContainsOre)
		{
			netIdentity.RebuildObservers();
		}
		OnDepositChanged();
	}

	public override void Respawn(IslandState currentState)
	{
		if (!ContainsOre && m_definition.SpawnsInState(currentState))
		{
			// Example: the Gaussian sample 0.6 is halved to 0.3, which is inside [-1, 1], and
			// times a YieldDeviation of 20 gives 6. A Yield of 100 at richness 1 then becomes 106,
			// and the result is never below 1.
			float defaultValue = m_definition.YieldDeviation * Mathf.Clamp(RandomUtil.GaussianValue * 0.5f, -1f, 1f);
			float yield = Mathf.Max((m_definition.Yield + defaultValue) * GameSettings.Current.DepositRichness, 1.0f);
			Spawn(Mathf.RoundToInt(yield));
		}
	}

	public override void Clear()
	{
		Spawn(0);
	}

	protected virtual void OnDepositChanged()
	{
		// Marks every sync bit dirty, so the new yield is sent on the next sync.
		SetDirtyBit(uint.MaxValue);
		DepositChanged?.Invoke(this);
	}

	/// <summary>
	/// Empty deposits are left out of the save.
	/// </summary>
	bool IPersistentSaveCondition.ShouldSave() => ContainsOre;
	void IPersistentBehaviourBase<DataOreDepositLocation>.Save(DataOreDepositLocation data)
	{
		data.Yield = Yield;
	}

	void IPersistentBehaviour<DataOreDepositLocation>.Load(DataOreDepositLocation data)
	{
		Spawn(Mathf.RoundToInt(data.Yield));
	}
}
