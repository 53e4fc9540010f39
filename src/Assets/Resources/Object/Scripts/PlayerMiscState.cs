/*
 * Mirrors whether the local player has the game window open while using nothing. The owning client
 * compares its local state with the synced value each frame and sends a command whenever they
 * differ, so the command repeats until the synced value catches up. The server stores the value
 * and marks the object dirty so it is serialized to others. Every instance drives the animator
 * flag from the synced value.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerMiscState : NetworkBehaviour{
	[System.Flags]
	private enum StateFlags {
		None = 0,
		InventoryActive = 1,
	}

	[NotNull]
	[SerializeField]
	private ToolUser m_toolUser;

	[NotNull]
	[SerializeField]
	private User m_user;

	private StateFlags m_state;

	// Update is called once per frame
	private void Update(){
		if (isLocalPlayer) {
			var state = GetLocalState();
			if (m_state != state) {
				m_cmdSetState.CallCommand(this, state);
			}
		}

		m_toolUser.Animators.SetBool(AnimatorHash.InGameWindow, (m_state & StateFlags.InventoryActive) != 0);
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState){
		writer.WritePackedUInt64((ulong) m_state);
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState){
		m_state = (StateFlags) reader.ReadPackedUInt64();
	}

	private StateFlags GetLocalState(){
		var state = StateFlags.None;
		if (UiScreenManager<GameWindowManager>.Instance.IsActive && m_user.UseObject.IsNull) {
			state |= StateFlags.InventoryActive;
		}

		return state;
	}

	private void OnCmdSetState(StateFlags data){
		m_state = data;
		// Marks every dirty bit, so the whole packed state is written again.
		SetDirtyBit(uint.MaxValue);
	}

	private static readonly CommandCall<PlayerMiscState, StateFlags> m_cmdSetState = new CommandCall<PlayerMiscState, StateFlags>((comp, data) => comp.OnCmdSetState(data), true, 0, 0);
}
