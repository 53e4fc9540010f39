using UnityEngine;

/// <summary>
/// The hand computer tool: toggles the apps placed in the slots of the user's <see cref="HandComputerConfig"/>.
/// </summary>
public class HandComputer : Tool
{
    private HandComputerConfig m_config;
    private HandComputerRuntime m_runtime;

    public HandComputerConfig Config => User != null && (m_config != null || User.TryGetComponent(out m_config)) ? m_config : null;
    public HandComputerRuntime Runtime => User != null && (m_runtime != null || User.TryGetComponent(out m_runtime)) ? m_runtime : null;

    /// <summary>
    /// Switches the app in the slot on or off; false when the slot is empty or the app can't be switched now.
    /// </summary>
    public bool Toggle(int slot)
    {
        var config = Config;
        var app = config != null && slot >= 0 && slot < config.Slots.Count ? config.Slots[slot] : null;
        if (app == null || Runtime == null || !Runtime.Toggle(app))
            return false;

        SetAnimatorTrigger(Runtime.IsOn(app) ? AnimatorHash.HandComputerActivateApp : AnimatorHash.HandComputerDeactivateApp);
        return true;
    }
}
