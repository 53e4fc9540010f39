/*
 * Holds an ore deposit, with its ore, its remaining yield and a spawned model, on a destroyed
 * module. On the server, OnSpawn rolls a yield from the original module's deposit data. Every
 * change goes through SetDeposit or the Yield setter, and both mark the object dirty for network
 * sync. Clients rebuild the whole deposit in OnDeserialize, and save data rebuilds it in Load. The
 * model's GameObject is reported as a persistent child, so its own state is saved with this
 * object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DestroyedModuleDeposit : DestroyedModuleBehaviour, IPersistentBehaviour<DataDestroyedModuleDeposit>, IPersistentBehaviourBase<DataDestroyedModuleDeposit>, IPersistentBehaviour, IPersistent, IDeposit, IDestroyedModuleBehaviour<GridModuleDeathDepositData>, IPersistentHierarchy
{
	[SerializeField]
	[NotNull]
	private Transform m_depositParent;

	private ItemDefinition m_ore;

	private int m_yield;

	private ExposedPrefab m_deposit;

	public GameObject Deposit => m_deposit.GetGameObject();

	public ItemDefinition Ore => m_ore;

	public int Yield
	{
		get
		{
			return m_yield;
		}
		// Setting the value to zero or below empties the deposit completely. That destroys the
		// model and clears the ore, so a mined-out deposit disappears.
		set
		{
			if (m_yield != value)
			{
				m_yield = value;
				if (m_yield <= 0)
				{
					ClearDeposit();
				}
				SetDirtyBit(uint.MaxValue);
			}
		}
	}

	float IDeposit.MiningSpeed => 1f;

	private void ClearDeposit()
	{
		// The comparison goes through UnityEngine.Object, so a model that has already been
		// destroyed counts as absent.
		if ((Object)m_deposit != (Object)null)
		{
			Object.Destroy(m_deposit.gameObject);
		}
		m_deposit = null;
		m_ore = null;
		m_yield = 0;
	}

	private void SetDeposit(ItemDefinition ore, int yield, ExposedPrefab modelPrefab)
	{
		// The deposit is always cleared first, so a new call fully replaces the old model. If the
		// ore, a positive yield or the model is missing, the deposit stays empty.
		ClearDeposit();
		if ((bool)ore && yield > 0 && (bool)modelPrefab)
		{
			m_ore = ore;
			m_yield = yield;
			m_deposit = Object.Instantiate(modelPrefab, m_depositParent.transform.position, m_depositParent.transform.rotation, m_depositParent);
		}
		SetDirtyBit(uint.MaxValue);
	}

	public override void OnSpawn(GameObject originalModule)
	{
		if (NetworkServer.active && originalModule.TryGetComponent<GridModuleDeathDepositData>(out var depositData))
		{
			// Random.Range with integers excludes its upper bound, so the +1 makes MaxYield
			// reachable. With Min 3 and Max 5 the roll is 3, 4 or 5.
			SetDeposit(depositData.DepositItem, UnityEngine.Random.Range(depositData.MinYield, depositData.MaxYield + 1), depositData.DepositModel);
		}
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// The model, ore and yield are written in the order that OnDeserialize reads them back.
		writer.SerializePrefabRef(m_deposit);
		writer.SerializeDefinition(m_ore);
		writer.WritePackedUInt32((uint)m_yield);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		ExposedPrefab deposit = reader.DeserializePrefabRef();
		ItemDefinition ore = reader.DeserializeDefinition() as ItemDefinition;
		int yield = (int)reader.ReadPackedUInt32();
		// On receiving this, clients destroy and re-create the deposit model.
		SetDeposit(ore, yield, deposit);
	}

	void IPersistentBehaviourBase<DataDestroyedModuleDeposit>.Save(DataDestroyedModuleDeposit data)
	{
		data.Ore = m_ore;
		data.Yield = m_yield;
		m_deposit.Save(ref data.Deposit);
	}

	void IPersistentBehaviour<DataDestroyedModuleDeposit>.Load(DataDestroyedModuleDeposit data)
	{
		// The saved yield is rounded to the nearest integer. The model is re-created from the
		// saved prefab reference, and then its saved GameObject state is applied.
		SetDeposit(data.Ore, Mathf.RoundToInt(data.Yield), data.Deposit.GetPrefab());
		if ((bool)m_deposit)
		{
			m_deposit.gameObject.Load((DataGameObject)data.Deposit);
		}
	}

	void IPersistentHierarchy.GetChildren(global::System.Collections.Generic.HashSet<GameObject> results)
	{
		if ((Object)m_deposit != (Object)null)
		{
			results.Add(m_deposit.gameObject);
		}
	}
}
