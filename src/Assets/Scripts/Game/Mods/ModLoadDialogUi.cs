/*
 * Dialog that lists the mods recorded in a save file next to the titles of the currently active
 * mods. It routes its three buttons to callbacks passed to Show.
 */
using UnityEngine;
using TMPro;
using JetBrains.Annotations;
using System;
using System.Linq;

public class ModLoadDialogUi : MonoBehaviour
{
    [NotNull, SerializeField] TMP_Text m_activeMods;
    [NotNull, SerializeField] TMP_Text m_saveFileMods;
    [SerializeField] string m_joinString = ", ";
    Action m_continue;
    Action m_switchMods;
    Action m_cancel;
    
    /// <summary>
    /// Show must run before the buttons are used. Each button handler invokes its stored callback
    /// and does nothing when that callback is null, which Cancel is by default.
    /// </summary>
    public void Show(ArrayReader<ModId> mods, Action continueAction, Action switchModsAction, Action cancelAction = null)
    {
        m_continue = continueAction;
        m_switchMods = switchModsAction;
        m_cancel = cancelAction;

        m_saveFileMods.text = mods.Select(s => s.DebugName).JoinStringOrDefault(m_joinString, string.Empty);
        m_activeMods.text = ModManager.ActiveMods.Select(s => s.Manifest.Title).JoinStringOrDefault(m_joinString, string.Empty);
    }

    public void Continue()
    {
        m_continue?.Invoke();
    }

    public void SwitchMods()
    {
        m_switchMods?.Invoke();
    }

    public void Cancel()
    {
        m_cancel?.Invoke();
    }
}
