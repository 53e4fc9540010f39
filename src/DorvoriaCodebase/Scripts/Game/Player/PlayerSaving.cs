/*
 * Saves the game on a timer and on quicksave requests, and only on the server while the player is
 * alive and a required component is active. Update arms the timer on the first frame, then
 * autosaves once the configured interval has passed and saving is allowed.
 */
using Rock;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Auto Save Component that handles client autosaving only when required components are enabled.
/// Save only on server side.
/// </summary>
public class PlayerSaving : MonoBehaviour
{
    public static readonly string QuicksaveName = "Quicksave";

    [NotNull]
    [SerializeField, Tooltip("Game is saved only when player is alive")]
    private Health m_health;
    [NotNull]
    [SerializeField, Tooltip("Game is saved only when required component is enabled")]
    private Behaviour m_requiredComponent;

    /// <summary>
    /// Time from last autosave.
    /// </summary>
    private double m_lastAutosaveTime;

    public double LastAutoSaveTime
    {
        get => m_lastAutosaveTime;
        set => m_lastAutosaveTime = value;
    }

    public bool CanSave => !m_health.IsDead && m_requiredComponent.isActiveAndEnabled && NetworkServer.active;

    public bool CanLoad => NetworkServer.active;

    public SavedGame QuickSaveSlot => new SavedGame(QuicksaveName);

    private void Update()
    {
        // Zero means unset, so the first frame records the current time instead of saving
        // immediately; assigning 0 through LastAutoSaveTime re-arms it.
        if (m_lastAutosaveTime == 0)
        {
            m_lastAutosaveTime = Time.time;
        }
        else if ((Time.time - m_lastAutosaveTime) > Options.Instance.AutoSaveSeconds && CanSave)
        {
            m_lastAutosaveTime = Time.time;
            SavedGame.AutoSave();
            HudNotifications.Add("Autosaved");
        }
    }

    public void QuickSave()
    {
        if (CanSave)
        {
            QuickSaveSlot.Save();
            HudNotifications.Add("Quicksaved");
        }
    }

    public void QuickLoad()
    {
        // Loads the fixed Quicksave slot, refusing incompatible saves and not applying mods.
        QuickSaveSlot.TryLoad(loadIncompatible: false, applyMods: false);
    }
}
