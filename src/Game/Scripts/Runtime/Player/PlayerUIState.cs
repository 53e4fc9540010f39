/*
 * Keeps an ordered list of active UI state tags for a player and syncs it over the network. The
 * owner requests changes through StateActivated and StateDeactivated, which send an
 * authority-checked command. The command handler edits the list, raises Changed and marks the
 * object dirty, so OnSerialize sends the whole list and non-owning clients replace their copy in
 * OnDeserialize. The last entry is the current state.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

class PlayerUiState : NetworkBehaviour
{
    private List<TagDefinition> m_activeStates = new List<TagDefinition>(capacity: 4);
    
    private static readonly CommandCall<PlayerUiState, TagDefinition, bool> m_cmdStateChange =
        new(((comp, data) => comp.OnCmdStateChange(data.Item1, data.Item2)),
            requiresAuthority: true);

    public event System.Action Changed;

    [Display]
    public ListReader<TagDefinition> ActiveStates => m_activeStates;

    /// <summary>
    /// Null when no state is active; otherwise the most recently activated tag, since activation
    /// moves a tag to the end.
    /// </summary>
    public TagDefinition CurrentState => m_activeStates.Count > 0 ? m_activeStates[m_activeStates.Count - 1] : null;

    public void StateActivated(TagDefinition stateTag)
    {
        m_cmdStateChange.CallCommand(this, stateTag, true);
    }

    public void StateDeactivated(TagDefinition stateTag)
    {
        m_cmdStateChange.CallCommand(this, stateTag, false);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WritePackedUInt32((uint)m_activeStates.Count);
        for (int i = 0; i < m_activeStates.Count; i++)
        {
            writer.SerializeDefinition(m_activeStates[i]);
        }
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        int stateCount = (int)reader.ReadPackedUInt32();

        // The owner does not apply incoming lists but still reads every definition, so the reader
        // ends up past this component's data.
        if (!netIdentity.hasAuthority)
        {
            m_activeStates.Clear();

            for (int i = 0; i < stateCount; i++)
            {
                // Entries that do not resolve to a TagDefinition are dropped, so the list can be
                // shorter than stateCount.
                if (reader.DeserializeDefinition() is TagDefinition stateTag)
                {
                    m_activeStates.Add(stateTag);
                }
            }

            Changed?.Invoke();
        }
        else
        {
            for (int i = 0; i < stateCount; i++)
            {
                reader.DeserializeDefinition();
            }
        }
    }
    
    private void OnCmdStateChange(TagDefinition stateTag, bool active)
    {
        // Removing first keeps a tag from being stored twice and moves a reactivated tag to the
        // end; for example, activating A on [A, B] gives [B, A].
        m_activeStates.Remove(stateTag);
        if (active) m_activeStates.Add(stateTag);
        Changed?.Invoke();

        // All dirty bits are set so the full list is serialized again.
        SetDirtyBit(uint.MaxValue);
    }
}
