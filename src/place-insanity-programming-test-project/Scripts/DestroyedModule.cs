/*
 * Records which item variant a destroyed module replaced, and passes the spawn event on to the
 * behaviours attached beside it. OnSpawn is the entry point: it copies the variant from the
 * original module, marks it for network sync, and then calls OnSpawn on each behaviour with the
 * original module's GameObject. The variant is sent over the network as a definition plus a
 * variant index, and saved as an item plus a variant key. OnSerialize and OnDeserialize must read
 * and write the same fields in the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DestroyedModule : NetworkBehaviour, IPersistentBehaviour<DataDestroyedModule>, IPersistentBehaviourBase<DataDestroyedModule>, IPersistentBehaviour, IPersistent
{
	[NotNull]
	[SerializeField]
	private DestroyedModuleBehaviour[] m_behaviours = EmptyArray<DestroyedModuleBehaviour>.Value;

	private ItemVariant m_original;

	[Display(25)]
	protected ItemObject OriginalPrefab
	{
		// Returns null when the recorded variant has no prefab, including the default variant.
		get
		{
			if (!m_original.TryGetPrefab(out ItemObject prefab))
			{
				return null;
			}
			return prefab;
		}
	}

	public ArrayReader<DestroyedModuleBehaviour> Behaviours => m_behaviours;

	public ItemVariant Original => m_original;

	protected override void Reset()
	{
		base.Reset();
		// Only sibling components on this GameObject are collected. Behaviours on child objects do
		// not take part in OnSpawn.
		m_behaviours = GetComponents<DestroyedModuleBehaviour>();
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// The full variant is written on every call, whether or not initialState is set. The
		// method then reports true so the sync is always sent.
		writer.SerializeDefinition(m_original.Item);
		writer.WritePackedUInt32((uint)m_original.VariantIndex);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		m_original.Item = (ItemDefinition)reader.DeserializeDefinition();
		m_original.VariantIndex = (int)reader.ReadPackedUInt32();
	}

	/// <summary>
	/// Returns true as soon as any behaviour implements the data interface for TData. With an empty
	/// array it returns false.
	/// </summary>
	public bool IsUsingData<TData>()
	{
		foreach (DestroyedModuleBehaviour behaviour in m_behaviours)
		{
			if (behaviour is IDestroyedModuleBehaviour<TData>)
			{
				return true;
			}
		}
		return false;
	}

	public void OnSpawn(GridModule originalModule)
	{
		if (originalModule.TryGetVariant(out m_original))
		{
			// uint.MaxValue sets every dirty bit, so clients receive the new variant.
			SetDirtyBit(uint.MaxValue);
		}
		else
		{
			// Clears any variant written by the failed TryGetVariant, so a stale or partial value
			// is not kept.
			m_original = default(ItemVariant);
		}
		foreach (DestroyedModuleBehaviour destroyedModuleBehaviour in m_behaviours)
		{
			destroyedModuleBehaviour.OnSpawn(originalModule.gameObject);
		}
	}

	void IPersistentBehaviourBase<DataDestroyedModule>.Save(DataDestroyedModule data)
	{
		data.OriginalItem = m_original.Item;
		data.OriginalVariantKey = m_original.Key;
	}

	void IPersistentBehaviour<DataDestroyedModule>.Load(DataDestroyedModule data)
	{
		// A missing item, or a key the item no longer has, both load as the default variant.
		m_original = ((!(data.OriginalItem != null)) ? default(ItemVariant) : (data.OriginalItem.TryGetVariant(data.OriginalVariantKey, out ItemVariant variant) ? variant : default(ItemVariant)));
	}
}
