/*
 * Replicates an Inventory from server to clients using a 128-bit dirty mask per slot. UpdateState
 * diffs the inventory against an InventoryState snapshot to produce that mask. Serialize then
 * sends either every slot or only the dirty ones, and Deserialize reads the same format on the
 * receiving side. GetPriority ranks how urgently each player should receive updates, and
 * GetVersion passes the inventory's version counter to the base class.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Dorvoria
{
	public class InventorySync : NetworkStateComponentBits
	{
		/// <summary>
		/// Fraction of tracked slots that must be dirty before a full resend is used. With 8
		/// tracked slots the cut-off is (int)6.0 = 6, so 7 dirty slots trigger a full sync and 6
		/// are sent slot by slot.
		/// </summary>
		private const float m_fullSyncThreshold = 0.75f;
		/// <summary>
		/// Static scratch set shared by every instance, reused when deserializing slot stats.
		/// </summary>
		private static PropertySet m_tmpSet = new PropertySet(8);
		[NotNull]
		[SerializeField]
		private Inventory m_inventory;
		[SerializeField]
		private ActiveUsers m_activeUsers;
		[SerializeField]
		private OnlineCargoConnector m_cargoConnector;
		[SerializeField]
		private float m_syncDistance;
		/// <summary>
		/// Created only in OnStartServer, so UpdateState and Serialize depend on the server having
		/// started first.
		/// </summary>
		private InventoryState m_state;
		public Inventory Inventory => m_inventory;
		protected override void Reset()
		{
			base.Reset();
			TryGetComponent(out m_inventory);
			TryGetComponent(out m_activeUsers);
			TryGetComponent(out m_cargoConnector);
		}
		public override void OnStartServer()
		{
			base.OnStartServer();
			m_state = new InventoryState();
		}
		public override void OnStopAuthority()
		{
			base.OnStopAuthority();
			if(isServer)
			{
				netIdentity.HasRemoteAuthority();
			}
		}
		protected override int GetVersion()
		{
			return m_inventory.Version;
		}
		/// <summary>
		/// The owner, active users and players who can see the linked cargo get top priority. With
		/// a cargo connector, anyone else gets 1; otherwise priority falls with distance. Example:
		/// with a sync distance of 10, a player 5 away gives squared distance 25, InverseLerp(0,
		/// 100, 25) = 0.25 and Lerp(2, 0, 0.25) = 1.5; at 10 or more the result is 0.
		/// </summary>
		protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition)
		{
			if(player == gameObject)
			{
				return float.MaxValue;
			}
			if(m_activeUsers != null && m_activeUsers.Contains(player))
			{
				return float.MaxValue;
			}
			if(m_cargoConnector != null)
			{
				if(m_cargoConnector.OnlineCargo != null && m_cargoConnector.OnlineCargo.HasVisibility(player))
				{
					return float.MaxValue;
				}
				return 1f;
			}
			if(m_syncDistance > 0f)
			{
				float squaredDistance = Vector3.SqrMagnitude(playerPosition - transform.position);
				float normalizedDistance = Mathf.InverseLerp(0f, m_syncDistance * m_syncDistance, squaredDistance);
				return Mathf.Lerp(2f, 0f, normalizedDistance);
			}
			return 0f;
		}
		protected override BitField128 UpdateState()
		{
			return m_state.Update<BitField128>(m_inventory);
		}
		protected override void Serialize(int clientConnectionId, NetworkWriter writer, ref BitField128 dirtySlots)
		{
			int halfCapacity = (int)(m_state.Count * m_fullSyncThreshold);
			int dirtySlotCount = dirtySlots.CountBitsSet;
			if(dirtySlotCount > halfCapacity)
			{
				writer.WritePackedUInt32(Utils.PackFlag((uint)m_inventory.SlotCount, isFullSync: true));
				if(m_inventory.HasDynamicCapacity)
				{
					writer.WritePackedUInt32((uint)m_inventory.RawCapacity);
				}
				NetworkInventorySerialization.SerializeSlots(writer, m_inventory.Slots, m_inventory.SlotCount);
			}
			else
			{
				int capacity = m_inventory.Capacity;
				writer.WritePackedUInt32(Utils.PackFlag((uint)dirtySlotCount, isFullSync: false));
				for(int i = 0; i < capacity; i++)
				{
					if(MathUtil.GetBit(ref dirtySlots, i))
					{
						writer.WritePackedUInt32((uint)i);
						NetworkInventorySerialization.SerializeSlot(writer, m_inventory.Slots[i]);
					}
				}
			}
		}
		protected override void Deserialize(NetworkReader reader)
		{
			// Reads fields in the same order Serialize wrote them. On a full update the inventory
			// is cleared and resized before any slots are read, so the full update replaces all
			// previous contents.
			var (count, isFullUpdate) = Utils.UnpackFlag(reader.ReadPackedUInt32());
			if(isFullUpdate)
			{
				m_inventory.Clear();
				if(m_inventory.HasDynamicCapacity)
				{
					m_inventory.SetCapacity((int)reader.ReadPackedUInt32());
				}
				NetworkInventorySerialization.DeserializeSlots(reader, (int)count, m_inventory, m_tmpSet);
			}
			else
			{
				for(uint i = 0u; i < count; i++)
				{
					int slotIndex = (int)reader.ReadPackedUInt32();
					InventoryItem slot = NetworkInventorySerialization.DeserializeSlot(reader, m_tmpSet);
					m_inventory.SetSlot(slotIndex, slot);
				}
			}
		}
	}
}
