/*
 * UI handlers that step the local player's skin through all skin definitions and request the
 * change through the context's SkinSwitch command.
 */
using System;
using UnityEngine;

public class SkinSwitchUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private UiContext m_context;
    
    private SkinSwitch m_switch;
    private CharacterSkin m_skin;
    
    public void NextSkin() => SetNextSkin(1);
    public void PreviousSkin() => SetNextSkin(-1);

    private void SetNextSkin(int offset)
    {
        var skins = RuntimeAssetDatabase.Get<CharacterSkinDefinition>();
        if (skins.Count > 0 && Player.Local.TryCacheComponentSafe(ref m_skin))
        {
            // If the current skin is not in the list, IndexOf returns -1, so NextSkin picks the
            // first skin.
            int index = MathUtil.Mod(skins.IndexOf(m_skin.Skin) + offset, skins.Count);
            SetSkin(skins[index]);
        }
    }
    
    public void SetSkin(CharacterSkinDefinition skin)
    {
        if (m_context.Context.TryCacheComponentSafe(ref m_switch))
            m_switch.SetClientSkin(skin);

    }
}
