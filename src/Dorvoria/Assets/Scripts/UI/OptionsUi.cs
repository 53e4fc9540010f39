/*
 * Keeps an options menu's dropdowns, sliders and toggles in step with the shared Options.Instance
 * settings, in both directions. Awake fills the language list and registers one listener per
 * control that writes the picked value into Options, then pulls the current settings into the
 * controls. Update repeats that pull every frame, so changes made elsewhere, such as by
 * ResetOptions or Cancel, show up in the menu. Dropdown indices turn into setting values through
 * the static arrays, whose order must match the dropdown entries. Save, Cancel and ResetOptions
 * hand straight off to Options.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class OptionsUi : MonoBehaviour
{
    // These must match the dropdown settings
    static CinematicCameraMode[] m_cameraOptions = new[] { CinematicCameraMode.Always, CinematicCameraMode.Travel, CinematicCameraMode.Never };
    /// <summary>
    /// The array position is the dropdown index, so picking index 2 writes 15 minutes and index 0
    /// writes 0.
    /// </summary>
    static int[] m_autosaveOptions = new[] { 0, 5, 15, 30 };
    static InputHintMode[] m_inputHintsOptions = new[] { InputHintMode.Auto, InputHintMode.MouseKeyboard, InputHintMode.Controller };
    static PickupNotificationsMode[] m_pickupNotificationOptions = new[] { PickupNotificationsMode.None, PickupNotificationsMode.Backpack, PickupNotificationsMode.Cargo, PickupNotificationsMode.Both };

    // Menu Buttons
    [NotNull, SerializeField] TMP_Dropdown m_language;
    [NotNull, SerializeField, Tooltip("Camera options: Always, Travel, Never")] TMP_Dropdown m_cameraMode;
    [NotNull, SerializeField] Slider m_fov;
    [NotNull, SerializeField, Tooltip("Autosave option: Off, 5 min, 15 min, 30 min")] TMP_Dropdown m_autoSave;
    [NotNull, SerializeField] Toggle m_toggleSprint;
    [NotNull, SerializeField] Toggle m_toggleCrouch;
    [NotNull, SerializeField] Toggle m_toggleZoom;
    [NotNull, SerializeField] Slider m_mouseSensitivity;
    [NotNull, SerializeField] Toggle m_mouseInvertY;
    [NotNull, SerializeField] Slider m_headbob;
    [NotNull, SerializeField] Toggle m_farenheit;
    [NotNull, SerializeField] Toggle m_analytics;
    [NotNull, SerializeField] Toggle m_sidebarHints;
    [NotNull, SerializeField, Tooltip("Show input hints for controller or mouse & keyboard")] TMP_Dropdown m_inputHints;
    [NotNull, SerializeField] Toggle m_showHud;
    [NotNull, SerializeField] Toggle m_showHelp;
    [NotNull, SerializeField] Toggle m_showFps;
    [NotNull, SerializeField] Slider m_hudScale;
    [NotNull, SerializeField, Tooltip("Camera options: None, Backpack, Cargo, Both")] TMP_Dropdown m_pickupNotificationMode;
    [NotNull, SerializeField] Slider m_volume;
    [NotNull, SerializeField] Slider m_musicVolume;
    [NotNull, SerializeField] Slider m_uiVolume;
    /// <summary>
    /// FormerlySerializedAs keeps the slider reference that was serialized under the old field
    /// name.
    /// </summary>
    [NotNull, SerializeField, FormerlySerializedAs("m_notificationVolume")] Slider m_warningVolume;
    [NotNull, SerializeField] Slider m_cameraSensitivity;
    [NotNull, SerializeField] Slider m_cameraSensitivityAim;
    [NotNull, SerializeField] Toggle m_cameraInvertX;
    [NotNull, SerializeField] Toggle m_cameraInvertY;
    [NotNull, SerializeField] Slider m_controllerDeadZone;

    public void Save() => Options.Instance.Save();
    public void Cancel() => Options.Reload();

    public void ResetOptions() => Options.ResetOptions();

    /// <summary>
    /// The listeners are registered before the first UpdateUi, so later writes from UpdateUi can
    /// reach them.
    /// </summary>
    void Awake()
    {
        // Language
        m_language.options = (from s in LocalizationManager.Languages
                              select CreateLanguageOption(s.Key, s.Value))
            .OrderBy(s => s.text).ToList();
        // The picked index is turned back into its option's stored language code. An index outside
        // the option list leaves LanguageCode unchanged.
        m_language.onValueChanged.AddListener(value => GetValue<string>(m_language, value, v => Options.Instance.LanguageCode = v));
        // CinematicCameraMode.Always is the fallback value passed to At along with the index.
        m_cameraMode.onValueChanged.AddListener(value => Options.Instance.CinematicCamera = m_cameraOptions.At(value, CinematicCameraMode.Always));
        m_fov.onValueChanged.AddListener(value => Options.Instance.Fov = value);
        m_autoSave.onValueChanged.AddListener(value => Options.Instance.AutoSaveMinutes = m_autosaveOptions.At(value, 5));

        // Controls
        m_toggleSprint.onValueChanged.AddListener(value => Options.Instance.ToggleSprint = value);
        m_toggleCrouch.onValueChanged.AddListener(value => Options.Instance.ToggleCrouch = value);
        m_toggleZoom.onValueChanged.AddListener(value => Options.Instance.ToggleZoom = value);
        // One slider drives both axes, so 2 becomes (2, 2). UpdateUi reads back only x.
        m_mouseSensitivity.onValueChanged.AddListener(value => Options.Instance.SetMouseSensitivity(Vector2.one * value));
        m_mouseInvertY.onValueChanged.AddListener(value => Options.Instance.SetMouseInvertY(value));
        m_headbob.onValueChanged.AddListener(value => Options.Instance.HeadBobAndShake = value);

        // Gameplay
        m_farenheit.onValueChanged.AddListener(value => Options.Instance.Fahrenheit = value);
        m_inputHints.onValueChanged.AddListener(value => Options.Instance.InputHints = m_inputHintsOptions.At(value, InputHintMode.MouseKeyboard));

        // System
        m_analytics.onValueChanged.AddListener(value => Options.Instance.Analytics = value);
        m_sidebarHints.onValueChanged.AddListener(value => Options.Instance.SidebarHints = value);

        // Accessibility
        m_showHud.onValueChanged.AddListener(value => Options.Instance.ShowHUD = value);
        m_showHelp.onValueChanged.AddListener(value => Options.Instance.ShowHelp = value);
        m_showFps.onValueChanged.AddListener(value => Options.Instance.ShowFps = value);
        // The slider works in percent, so 150 is stored as 1.5. UpdateUi multiplies by 100 to
        // reverse this.
        m_hudScale.onValueChanged.AddListener(value => Options.Instance.HudScale = value / 100.0f);
        m_pickupNotificationMode.onValueChanged.AddListener(value => Options.Instance.PickupNotifications = m_pickupNotificationOptions.At(value, PickupNotificationsMode.Both));

        // Audio
        m_volume.onValueChanged.AddListener(volume => Options.Instance.Volume = volume);
        m_musicVolume.onValueChanged.AddListener(volume => Options.Instance.MusicVolume = volume);
        m_uiVolume.onValueChanged.AddListener(volume => Options.Instance.UiVolume = volume);
        m_warningVolume.onValueChanged.AddListener(volume => Options.Instance.WarningVolume = volume);

        // Look
        m_cameraSensitivity.onValueChanged.AddListener(value => Options.Instance.SetLookSensitivity(Vector2.one * value));
        m_cameraInvertX.onValueChanged.AddListener(value => Options.Instance.SetLookInvertX(value));
        m_cameraInvertY.onValueChanged.AddListener(value => Options.Instance.SetLookInvertY(value));
        m_controllerDeadZone.onValueChanged.AddListener(value => Options.Instance.SetControllerDeadZoneMin(value));
        m_cameraSensitivityAim.onValueChanged.AddListener(value => Options.Instance.CameraAimSensitivity = value);

        // Setting .value or .isOn fires onValueChanged when the value differs from the control's
        // current one. Outside the audio section, that writes the same setting back into Options.
        UpdateUi();
    }

    void Update()
    {
        // Polling every frame picks up changes to Options from any source, with no refresh call
        // needed.
        UpdateUi();
    }

    void UpdateUi()
    {
        // The mouse sensitivity is read once, and both the slider and the invert-Y toggle use it.
        var mouse = Options.Instance.MouseSensitivity;

        // Menu
        SetValue<string>(m_language, Options.Instance.LanguageCode);
        // Array.IndexOf gives -1 when the current setting is not in the lookup array. The same
        // goes for the other dropdowns below.
        m_cameraMode.value = Array.IndexOf(m_cameraOptions, Options.Instance.CinematicCamera);
        m_fov.value = Options.Instance.Fov;
        // A stored value missing from the table, such as 10 minutes, gives index -1.
        m_autoSave.value = Array.IndexOf(m_autosaveOptions, Options.Instance.AutoSaveMinutes);

        // Controls
        m_toggleSprint.isOn = Options.Instance.ToggleSprint;
        m_toggleCrouch.isOn = Options.Instance.ToggleCrouch;
        m_toggleZoom.isOn = Options.Instance.ToggleZoom;
        m_mouseSensitivity.value = mouse.AbsoluteValue.x;
        m_mouseInvertY.isOn = mouse.InvertY;
        m_headbob.value = Options.Instance.HeadBobAndShake;

        // Gameplay
        m_farenheit.isOn = Options.Instance.Fahrenheit;
        m_inputHints.value = Array.IndexOf(m_inputHintsOptions, Options.Instance.InputHints);

        // System
        m_analytics.isOn = Options.Instance.Analytics;
        m_sidebarHints.isOn = Options.Instance.SidebarHints;

        // Accessibility
        m_showHud.isOn = Options.Instance.ShowHUD;
        m_showHelp.isOn = Options.Instance.ShowHelp;
        m_showFps.isOn = Options.Instance.ShowFps;
        m_hudScale.value = Options.Instance.HudScale * 100;
        m_pickupNotificationMode.value = Array.IndexOf(m_pickupNotificationOptions, Options.Instance.PickupNotifications);

        // Audio
        m_volume.SetValueWithoutNotify(Options.Instance.Volume);
        m_musicVolume.SetValueWithoutNotify(Options.Instance.MusicVolume);
        m_uiVolume.SetValueWithoutNotify(Options.Instance.UiVolume);
        m_warningVolume.SetValueWithoutNotify(Options.Instance.WarningVolume);

        // Look
        var look = Options.Instance.CameraSensitivity;
        // Only the x axis is shown, which matches the single-value slider that sets both axes.
        m_cameraSensitivity.value = look.AbsoluteValue.x;
        m_cameraInvertX.isOn = look.InvertX;
        m_cameraInvertY.isOn = look.InvertY;
        m_cameraSensitivityAim.value = Options.Instance.CameraAimSensitivity;
        // Only the dead zone's Min is shown, matching the listener that sets only the minimum.
        m_controllerDeadZone.value = Options.Instance.ControllerDeadZone.OrDefault().Min;
    }

    /// <summary>
    /// Builds a dropdown entry whose text is the language name and whose Value is the language
    /// code. When the localized name differs from the language name, both appear, as in "Deutsch
    /// (German)".
    /// </summary>
    static TMP_Dropdown.OptionData CreateLanguageOption(string languageCode, LocalizationManager.LanguageInfo info)
    {
        if (info.LocalizedName == info.LanguageName)
        {
            // The null check covers the case where both names are null and therefore compare
            // equal, so the label becomes "".
            return new DropdownCustomOption(info.LanguageName ?? "", languageCode);
        }
        else
        {
            return new DropdownCustomOption($"{info.LocalizedName} ({info.LanguageName})", languageCode);
        }
    }

    /// <summary>
    /// Searches the options in order for the first one whose Value equals the given value and
    /// selects it. Every option must be a DropdownCustomOption, or the cast throws. If nothing
    /// matches, the selection is set to -1.
    /// </summary>
    static void SetValue<T>(TMP_Dropdown dropdown, T value)
    {
        for (var i = 0; i < dropdown.options.Count; i++)
        {
            if (((DropdownCustomOption)dropdown.options[i]).Value.Equals(value))
            {
                dropdown.value = i;
                return;
            }
        }
        dropdown.value = -1;
    }

    /// <summary>
    /// Turns a selected index back into its typed Value and passes that to resultSetter. An
    /// out-of-range index, such as -1 from SetValue, is ignored, so the setter is not called.
    /// </summary>
    static void GetValue<T>(TMP_Dropdown dropdown, int value, Action<T> resultSetter)
    {
        if (value >= 0 && value < dropdown.options.Count)
        {
            var option = (DropdownCustomOption)dropdown.options[value];
            // The cast to T throws if the stored Value is not of type T.
            resultSetter(((T)option.Value));
        }
    }
}
