/*
 * Enables the button only when a saved game exists, and on Load opens the save with the newest
 * LastWrite time.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A function to load the last save.
/// </summary>
public class LoadLastSave : MonoBehaviour 
{
    [NotNull, SerializeField]
    private Selectable m_button;

    [NotNull, SerializeField]
    private UiScreen m_compatibilityError;


    private void OnEnable()
    {
        m_button.interactable = GetLastSave() != null;
    }

    public void Load()
    {
        var lastSave = GetLastSave();
        if (lastSave.Exists)
        {
            // Compatibility check
            if (!lastSave.Load(loadIncompatible: Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.LeftShift), true))
            {
                // Load returning false opens the error screen; holding Left Ctrl or Left Shift
                // passes loadIncompatible as true.
                MainMenuManager.Instance.Open(m_compatibilityError);
            }
        }
    }

    private static SavedGame GetLastSave()
    {
        SavedGame lastSave = null;
        foreach (var path in SavedGame.Saves)
        {
            SavedGame save = new SavedGame(path);
            // Only a strictly newer save replaces the current pick, so on equal times the first
            // one enumerated wins.
            if (lastSave == null || save.LastWrite > lastSave.LastWrite)
            {
                lastSave = save;
            }
        }

        return lastSave;
    }
}
