/*
 * Replicates a FactoryHub's mode and its recipe slots to clients, and turns client edits into
 * network commands. The Mode and indexer setters and the Cmd methods only send commands; the
 * matching OnCmd handlers apply the change to the hub, and each first marks the sender's client
 * dirty. GetVersion bumps CurrentVersion whenever the hub's mode or slot version differs from the
 * cached copies. Serialize writes the mode and then every slot, and Deserialize reads them back in
 * the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

/// Synchronizes FactoryHub to clients
public class FactoryHubSync : NetworkStateComponent {
		
	[NotNull, SerializeField] FactoryHub       m_hub;
	[NotNull, SerializeField] ActiveUsers      m_activeUsers;
	
	/// <summary>
	/// Cached copies of the hub state that GetVersion last saw, used only to detect changes.
	/// </summary>
	FactoryHubMode    m_mode;
	int               m_slotsVersion;
	
	public FactoryHub Hub => m_hub;
	
	public FactoryHubMode Mode {
		get {
			return m_hub.Mode;
		}
		// Sends a command instead of writing the hub, so the getter shows the new mode only after
		// it has been applied and synced.
		set {
			m_cmdSetMode.CallCommand(this, (byte)value);
		}
	}
	
	public EnumMask<FactoryHubMode> AllowedModes {
		get => m_hub.AllowedModes;
	}
	
	public int SlotCount {
		get => m_hub.SlotCount;
	}
	
	public RecipeAmount this[int slotIndex]  {
		get => m_hub[slotIndex];
		set => m_cmdSetSlot.CallCommand(this, slotIndex, value.Recipe, value.Amount);
	}
	
	protected override void Reset() {
		base.Reset();
		
		TryGetComponent(out m_hub);
		TryGetComponent(out m_activeUsers);
	}
	
	/// <summary>
	/// Only the increment command asks IsActiveUser for ValidationFlags.All; every other command
	/// uses ValidationFlags.None.
	/// </summary>
	public override bool ValidateCommand(NetworkConnection sender, int cmdHash) {
		return m_activeUsers.IsActiveUser(CommandContext.Player, cmdHash == m_cmdIncrementSlot.CmdHash ? ValidationFlags.All : ValidationFlags.None);
	}
	
	public int GetAmount(ItemDefinition item, int maxAmount) {
		return m_hub.GetAmount(item, maxAmount);
	}
	
	/// <summary>
	/// Increments the first slot whose recipe equals the producer's active recipe. It does nothing
	/// when there is no active recipe or no slot matches.
	/// </summary>
	public void CmdIncrementActiveSlot(int increment) {
		var activeRecipe = m_hub.Producer.ActiveRecipe;
		if (activeRecipe == null)
			return;
		
		for (int i = 0; i < SlotCount; i++) {
			if (this[i].Recipe == activeRecipe) {
				CmdIncrementSlot(i, increment);
				break;
			}
		}
	}
	
	public void CmdIncrementSlot(int slotIndex, int increment) {
		m_cmdIncrementSlot.CallCommand(this, slotIndex, increment);
	}
	
	public void CmdMoveSlot(int sourceIndex, int targetIndex) {
		m_cmdMoveSlot.CallCommand(this, sourceIndex, targetIndex);
	}
	
	public void CmdDeleteSlot(int slotIndex) {
		m_cmdDeleteSlot.CallCommand(this, slotIndex);
	}
	
	public void CmdClearQueue() {
		m_cmdClearQueue.CallCommand(this);
	}
	
	bool IsSlotIndex(int slotIndex) {
		return slotIndex >= 0 && slotIndex < m_hub.SlotCount;
	}
	
	/// <summary>
	/// MarkClientDirty runs before the bounds check, so the sender is marked even when the command
	/// is ignored.
	/// </summary>
	void OnCmdMoveSlot(int sourceIndex, int targetIndex) {
		MarkClientDirty(CommandContext.Sender);
		
		// targetIndex may equal SlotCount, which places the slot at the end of the queue.
		if (!IsSlotIndex(sourceIndex) || targetIndex < 0 || targetIndex > m_hub.SlotCount) {
			return;
		}
		
		// After the delete, every slot past sourceIndex moves down one place. Example with five
		// slots, source 1 and target 4: the slot is deleted at 1 and inserted at 3.
		if (sourceIndex < targetIndex) {
			targetIndex--;
		}
		
		var slotData = m_hub[sourceIndex];
		m_hub.DeleteSlot(sourceIndex);
		m_hub.InsertSlot(targetIndex, slotData);
	}
	
	void OnCmdDeleteSlot(int slotIndex) {
		MarkClientDirty(CommandContext.Sender);
		
		if (!IsSlotIndex(slotIndex)) {
			return;
		}
		
		m_hub.DeleteSlot(slotIndex);
	}
	
	void OnCmdClearQueue() {
		MarkClientDirty(CommandContext.Sender);
		
		m_hub.ClearQueue();
	}
	
	void OnCmdSetSlot(int slotIndex, Recipe recipe, int amount) {
		MarkClientDirty(CommandContext.Sender);
		
		if (!IsSlotIndex(slotIndex)) {
			return;
		}
		
		m_hub[slotIndex] = new RecipeAmount {
			Recipe = recipe,
			Amount = amount,
		};
	}
	
	void OnCmdIncrementSlot(int slotIndex, int amount) {
		MarkClientDirty(CommandContext.Sender);
		
		if (!IsSlotIndex(slotIndex)) {
			return;
		}
		
		var slotData = m_hub[slotIndex];
		// The sum is computed in long so an overflow can be detected. Example: an amount of
		// int.MaxValue plus an increment of 1 is out of range, and the command is dropped without
		// any change.
		long newAmount = (long)slotData.Amount + amount;
		if (newAmount > int.MaxValue || newAmount < int.MinValue) {
			return;
		}
		slotData.Amount = (int)newAmount;
		m_hub[slotIndex] = slotData;
	}
	
	void OnCmdSetMode(byte mode) {
		MarkClientDirty(CommandContext.Sender);
		
		m_hub.Mode = (FactoryHubMode)mode;
	}
	
	/// <summary>
	/// The counter rises at most once per call, however many changes happened since the last call.
	/// </summary>
	protected override int GetVersion() {
		if (m_mode != m_hub.Mode || m_slotsVersion != m_hub.SlotsVersion) {
			m_mode         = m_hub.Mode;
			m_slotsVersion = m_hub.SlotsVersion;
			CurrentVersion++;
		}
		return CurrentVersion;
	}
	
	/// <summary>
	/// Players in the active users list get the highest possible priority; everyone else gets 1.
	/// </summary>
	protected override float GetPriority(int clientConnectionId, GameObject player, Vector3 playerPosition) {
		if (m_activeUsers.Contains(player)) {
			return float.MaxValue;
		}
		return 1f;
	}
	
	/// <summary>
	/// Returns false without writing anything when availableSpace is below 105.
	/// </summary>
	protected override bool Serialize(int clientConnectionId, NetworkWriter writer, int availableSpace, ref ServerCustomData customData) {
		
		if (availableSpace < 105) {
			return false;
		}
		
		writer.WriteByte((byte)m_hub.Mode);
		
		for (int i = 0; i < m_hub.SlotCount; i++) {
			writer.SerializeDefinition(m_hub[i].Recipe);
			// Adding one lets an amount of -1 be written as 0 in the unsigned packed form;
			// Deserialize subtracts it again.
			writer.WritePackedUInt32((uint)(m_hub[i].Amount + 1));
		}
		
		return true;
	}
	
	/// <summary>
	/// Reads as many slots as the local hub has, so this only matches Serialize if both sides have
	/// the same SlotCount.
	/// </summary>
	protected override void Deserialize(NetworkReader reader) {
		m_hub.Mode = (FactoryHubMode)reader.ReadByte();
		
		for (int i = 0; i < m_hub.SlotCount; i++) {
			m_hub[i] = new RecipeAmount {
				Recipe = (Recipe)reader.DeserializeDefinition(),
				Amount = (int)reader.ReadPackedUInt32() - 1,
			};
		}
	}
	
	/// <summary>
	/// Each lambda unpacks the command's payload and passes it to the matching OnCmd handler.
	/// </summary>
	static readonly CommandCall<FactoryHubSync, int, int>                      m_cmdMoveSlot       = new CommandCall<FactoryHubSync, int, int>((comp, data) => comp.OnCmdMoveSlot(data.Item1, data.Item2));
	static readonly CommandCall<FactoryHubSync, int>                           m_cmdDeleteSlot     = new CommandCall<FactoryHubSync, int>((comp, data) => comp.OnCmdDeleteSlot(data));
	static readonly CommandCall<FactoryHubSync>                       m_cmdClearQueue     = new CommandCall<FactoryHubSync>((comp, data) => comp.OnCmdClearQueue());
	static readonly CommandCall<FactoryHubSync, int, Recipe, int>              m_cmdSetSlot        = new CommandCall<FactoryHubSync, int, Recipe, int>((comp, data) => comp.OnCmdSetSlot(data.Item1, data.Item2, data.Item3));
	static readonly CommandCall<FactoryHubSync, int, int>                      m_cmdIncrementSlot  = new CommandCall<FactoryHubSync, int, int>((comp, data) => comp.OnCmdIncrementSlot(data.Item1, data.Item2));
	static readonly CommandCall<FactoryHubSync, byte>                          m_cmdSetMode        = new CommandCall<FactoryHubSync, byte>((comp, data) => comp.OnCmdSetMode(data));
	
}
