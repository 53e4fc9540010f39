/*
 * An ore deposit that is the destroyed object itself and has no separate model. The server rolls
 * ore and yield in OnSpawn. The same state is synced in OnSerialize and OnDeserialize and saved in
 * Save and Load. The whole GameObject is destroyed when the yield drops to zero or below, or when
 * a deposit is set without ore or without a positive yield.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DestroyedStandaloneDeposit : DestroyedModuleBehaviour, IPersistentBehaviour<DataDestroyedModuleDeposit>, IPersistentBehaviourBase<DataDestroyedModuleDeposit>, IPersistentBehaviour, IPersistent, IDeposit, IDestroyedModuleBehaviour<GridModuleDeathDepositData>
{
	private ItemDefinition m_ore;

	private int m_yield;

	public ItemDefinition Ore => m_ore;

	public int Yield
	{
		get
		{
			return m_yield;
		}
		set
		{
			if (m_yield != value)
			{
				m_yield = value;
				if (m_yield <= 0)
				{
					// A mined-out deposit removes its entire GameObject, not only its data.
					Object.Destroy(base.gameObject);
				}
				SetDirtyBit(uint.MaxValue);
			}
		}
	}

	float IDeposit.MiningSpeed => 1f;

	private void SetDeposit(ItemDefinition ore, int yield)
	{
		// Missing ore or a non-positive yield destroys the object. This happens on any path
		// through here: spawn, a received sync or a load.
		if ((bool)ore && yield > 0)
		{
			m_ore = ore;
			m_yield = yield;
		}
		else
		{
			Object.Destroy(base.gameObject);
		}
		SetDirtyBit(uint.MaxValue);
	}

	public override void OnSpawn(GameObject originalModule)
	{
		if (NetworkServer.active && originalModule.TryGetComponent<GridModuleDeathDepositData>(out var depositData))
		{
			// The +1 makes MaxYield inclusive, because integer Random.Range excludes its upper
			// bound.
			SetDeposit(depositData.DepositItem, UnityEngine.Random.Range(depositData.MinYield, depositData.MaxYield + 1));
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		writer.SerializeDefinition(m_ore);
		writer.WritePackedUInt32((uint)m_yield);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		ItemDefinition ore = reader.DeserializeDefinition() as ItemDefinition;
		int yield = (int)reader.ReadPackedUInt32();
		SetDeposit(ore, yield);
	}

	void IPersistentBehaviourBase<DataDestroyedModuleDeposit>.Save(DataDestroyedModuleDeposit data)
	{
		data.Ore = m_ore;
		data.Yield = m_yield;
	}

	void IPersistentBehaviour<DataDestroyedModuleDeposit>.Load(DataDestroyedModuleDeposit data)
	{
		// The saved yield is rounded. A save with no ore or with a yield of zero destroys the
		// object on load.
		SetDeposit(data.Ore, Mathf.RoundToInt(data.Yield));
	}
}
