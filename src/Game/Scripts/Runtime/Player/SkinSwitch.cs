/*
 * Lets an active user change a player's skin through a networked command. ValidateCommand rejects
 * commands whose context player is not an active user, and the handler applies the skin to that
 * player's CharacterSkin rather than to this object.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SkinSwitch : NetworkBehaviour
{
    private static readonly CommandCall<SkinSwitch, CharacterSkinDefinition> m_setSkin = new CommandCall<SkinSwitch, CharacterSkinDefinition>((comp, data) => comp.OnCmdSetSkin(data));

    [NotNull]
    [SerializeField]
    private ActiveUsers m_activeUsers;

    public override bool ValidateCommand(NetworkConnection sender, int cmdHash)
    {
        return m_activeUsers.IsActiveUser(CommandContext.Player);
    }

    public void SetClientSkin(CharacterSkinDefinition skin) => m_setSkin.CallCommand(this, skin);

    private void OnCmdSetSkin(CharacterSkinDefinition data)
    {
        if (CommandContext.Player.TryGetComponentSafe(out CharacterSkin player))
        {
            player.Skin = data;
        }
    }
}
