/*
 * Binds the video options screen to the shared Options instance. Awake builds the resolution list
 * and wires each control so that a change writes the matching option. Update then reads every
 * option back into the controls each frame, so changes made elsewhere, such as by a quality
 * profile, show up at once. Window mode and resolution are written only when ApplyWindowSettings
 * is called. Localize rebuilds the window-mode dropdown from localized names. Preview hides the UI
 * and captures the screen under the pending settings and then under the saved settings. It
 * restores the pending settings and opens a preview window that compares the two captures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class OptionsVideoUi : LocalizedBehaviour
{
    private (int w, int h)[] m_resolutions;
    /// <summary>
    /// Array order matches the antialiasing dropdown entries, because the dropdown index maps to an
    /// option through this array and the option is found again with IndexOf.
    /// </summary>
    private static AntialiasOption[] m_aaOptions = new AntialiasOption[]
    {
        AntialiasOption.None,
        AntialiasOption.Fxaa,
        AntialiasOption.SmaaLow,
        AntialiasOption.SmaaMedium,
        AntialiasOption.SmaaHigh,
        AntialiasOption.TaaLow,
        AntialiasOption.TaaMedium,
        AntialiasOption.TaaHigh,
        AntialiasOption.TaaUltra,
    };

    [NotNull, SerializeField] private UiScreen m_previewWindow;

    [NotNull, SerializeField] private TMP_Dropdown m_resolution;
    [NotNull, SerializeField, Tooltip("Camera options: ExclusiveFullScreen, FullScreenWindow, Windowed")]
    private TMP_Dropdown m_mode;
    [SerializeField, LocalizedStringFormat("screen.options.video.windowMode.fullscreen", "Window mode option")]
    private LocalizedString m_fullscreen = (LocalizedString)"Fullscreen";
    [SerializeField, LocalizedStringFormat("screen.options.video.windowMode.borderless", "Window mode option")]
    private LocalizedString m_borderless = (LocalizedString)"Borderless";
    [SerializeField, LocalizedStringFormat("screen.options.video.windowMode.window", "Window mode option")]
    private LocalizedString m_window = (LocalizedString)"Window";
    [NotNull, SerializeField, Tooltip("Warning visible when fullscreen is selected")]
    private GameObject m_fullscreenWarning;
    [NotNull, SerializeField] private TextMeshProUGUI m_refreshRate;
    /// <summary>
    /// Parallel to m_windowModes: the same index gives a mode's display name and its
    /// FullScreenMode, and both lists match the dropdown entries.
    /// </summary>
    private List<string> m_windowModeNames = new List<string>(4);
    private List<FullScreenMode> m_windowModes = new List<FullScreenMode>(4);

    [NotNull, SerializeField] private TMP_Dropdown m_qualityProfile;
    [NotNull, SerializeField] private TMP_Dropdown m_antialiasing;
    [NotNull, SerializeField] private Toggle m_vsync;
    [NotNull, SerializeField] private LocalizedUiDropdown m_fpsLimit;
    [NotNull, SerializeField] private TMP_Dropdown m_renderQuality;
    [NotNull, SerializeField] private TMP_Dropdown m_textureQuality;
    [NotNull, SerializeField] private TMP_Dropdown m_shadowMode;
    [NotNull, SerializeField] private TMP_Dropdown m_shadowQuality;
    [NotNull, SerializeField] private TMP_Dropdown m_ssaoQuality;
    [NotNull, SerializeField] private TMP_Dropdown m_bloomQuality;
    [NotNull, SerializeField] private Slider m_lodLevel;
    [NotNull, SerializeField] private Slider m_grassLevel;
    [NotNull, SerializeField] private Toggle m_softParticles;

    protected override void Awake()
    {
        base.Awake();

        // Only width and height are kept, so modes that differ in refresh rate collapse into one
        // entry through Distinct. Heights below 600 are left out, and the list keeps the reverse
        // of the order Unity reports.
        m_resolutions = Screen.resolutions.Reverse().Where(s => s.height >= 600).Select(s => (s.width, s.height)).Distinct().ToArray();
        m_resolution.options = m_resolutions.Select(s => new TMP_Dropdown.OptionData($"{s.w} x {s.h}")).ToList();

        // The -1 fallback matches no real mode, so the warning hides when the index has no mode.
        m_mode.onValueChanged.AddListener(i => UpdateFullscreenWarning(m_windowModes.At(i, (FullScreenMode)(-1))));
        m_qualityProfile.onValueChanged.AddListener(value => SetProfile(value));
        m_antialiasing.onValueChanged.AddListener(value => Options.Instance.Antialiasing = m_aaOptions.At(value, AntialiasOption.None));
        m_vsync.onValueChanged.AddListener(value => Options.Instance.VSync = value);
        // The dropdown entry's Id is parsed as the limit. An out-of-range index or an Id that does
        // not parse stores 0.
        m_fpsLimit.Dropdown.onValueChanged.AddListener(value => Options.Instance.FpsLimit = value >= 0 && value < m_fpsLimit.Options.Count && int.TryParse(m_fpsLimit.Options[value].Id, out var limit) ? limit : 0);
        m_renderQuality.onValueChanged.AddListener(value => SetRenderQuality(value));
        m_textureQuality.onValueChanged.AddListener(value => Options.Instance.TextureMipLimit = value);
        m_shadowMode.onValueChanged.AddListener(value => Options.Instance.ShadowMode = value);
        m_shadowQuality.onValueChanged.AddListener(value => Options.Instance.ShadowQuality = value);
        // The SSAO dropdown is shifted by one, so entry 0 stores -1 and entry 2 stores 1; UpdateUi
        // adds the 1 back.
        m_ssaoQuality.onValueChanged.AddListener(value => Options.Instance.SsaoQuality = value - 1);
        m_bloomQuality.onValueChanged.AddListener(value => Options.Instance.BloomQuality = value);
        m_lodLevel.onValueChanged.AddListener(value => Options.Instance.Lod = value);
        m_grassLevel.onValueChanged.AddListener(value => Options.Instance.GrassDensity = value);
        m_softParticles.onValueChanged.AddListener(value => Options.Instance.SoftParticles = value);
    }

    private void OnEnable()
    {
        // IndexOf gives -1 when the current screen size is not among the listed resolutions.
        m_resolution.value = Array.IndexOf(m_resolutions, (Screen.width, Screen.height));
        // A current mode that is not offered falls back to the first entry.
        m_mode.value = Math.Max(0, m_windowModes.IndexOf(Screen.fullScreenMode));
        UpdateFullscreenWarning(Screen.fullScreenMode);
    }

    private void Update()
    {
        UpdateUi();
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_fullscreen);
        handler.Process(ref m_borderless);
        handler.Process(ref m_window);

        // Mode names come from localized strings, so the dropdown is refilled after every
        // localization pass.
        UpdateWindowModes();
        m_mode.ClearOptions();
        m_mode.AddOptions(m_windowModeNames);
        m_mode.RefreshShownValue();
    }

    private void UpdateFullscreenWarning(FullScreenMode currentMode)
    {
        m_fullscreenWarning.SetActive(currentMode == FullScreenMode.ExclusiveFullScreen);
    }

    private void UpdateWindowModes()
    {
        m_windowModeNames.Clear();
        m_windowModes.Clear();

        // Exclusive fullscreen is offered only in the Windows player. Elsewhere the "fullscreen"
        // label maps to FullScreenWindow and there is no borderless entry.
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            m_windowModes.Add(FullScreenMode.ExclusiveFullScreen);
            m_windowModes.Add(FullScreenMode.FullScreenWindow);
            m_windowModes.Add(FullScreenMode.Windowed);
            m_windowModeNames.Add(m_fullscreen);
            m_windowModeNames.Add(m_borderless);
            m_windowModeNames.Add(m_window);
        }
        else
        {
            m_windowModes.Add(FullScreenMode.FullScreenWindow);
            m_windowModes.Add(FullScreenMode.Windowed);
            m_windowModeNames.Add(m_fullscreen);
            m_windowModeNames.Add(m_window);
        }
    }

    private void UpdateUi()
    {
        m_refreshRate.text = $"{Screen.currentResolution.refreshRateRatio.value:0} Hz";
        // The profile dropdown has one entry per quality level plus a custom entry at index
        // names.Length, which is selected whenever CustomQuality is set.
        m_qualityProfile.value = Options.Instance.CustomQuality ? QualitySettings.names.Length : Options.Instance.RenderQuality;
        m_antialiasing.value = Array.IndexOf(m_aaOptions, Options.Instance.Antialiasing);
        m_vsync.isOn = Options.Instance.VSync;
        m_fpsLimit.Dropdown.value = FindFpsLimitIndex();
        m_renderQuality.value = Options.Instance.RenderQuality;
        m_textureQuality.value = Options.Instance.TextureMipLimit;
        m_shadowMode.value = Options.Instance.ShadowMode;
        m_shadowQuality.value = Options.Instance.ShadowQuality;
        m_ssaoQuality.value = Options.Instance.SsaoQuality + 1;
        m_bloomQuality.value = Options.Instance.BloomQuality;
        m_lodLevel.value = Options.Instance.Lod;
        m_grassLevel.value = Options.Instance.GrassDensity;
        m_softParticles.isOn = Options.Instance.SoftParticles;
    }

    private int FindFpsLimitIndex()
    {
        for (int i = 0; i < m_fpsLimit.Options.Count; i++)
        {
            if (int.TryParse(m_fpsLimit.Options[i].Id, out int fps) && fps == Options.Instance.FpsLimit)
            {
                return i;
            }
        }

        // -1 means the current limit matches no dropdown entry.
        return -1;
    }

    private void SetProfile(int value)
    {
        // Choosing the custom entry keeps the current level and passes true. Choosing a named
        // level applies that level with false.
        if (value >= QualitySettings.names.Length)
        {
            Options.Instance.SetRenderQuality(Options.Instance.RenderQuality, true);
        }
        else
        {
            Options.Instance.SetRenderQuality(value, false);
        }
    }

    private void SetRenderQuality(int value)
    {
        // Picking the level that is already active does nothing.
        if (Options.Instance.RenderQuality != value)
        {
            Options.Instance.SetRenderQuality(value, true);
        }
    }

    public void ApplyWindowSettings()
    {
        // m_resolutions stays null until Awake has run.
        if (m_resolutions != null)
        {
            (int w, int h) = m_resolutions.At(m_resolution.value, (Screen.width, Screen.height));
            FullScreenMode mode = m_windowModes.At(m_mode.value, FullScreenMode.Windowed);
            Debug.Log($"Changing screen settings, {mode}: {w}x{h}");
            Screen.SetResolution(w, h, mode);
            Debug.Log($"Current screen settings, {Screen.fullScreenMode}: {Screen.width}x{Screen.height}");
        }
    }

    public void Preview()
    {
        StartCoroutine(PreviewRoutine());
    }

    /// <summary>
    /// The first capture records the screen under the current, unsaved options with the canvas
    /// hidden. Options are then reloaded and applied for a second capture of the saved settings.
    /// The unsaved options are restored from a JSON snapshot, and the saved capture goes on the
    /// left with the unsaved capture on the right.
    /// </summary>
    private IEnumerator PreviewRoutine()
    {
        yield return null;
        var canvas = GetComponentInParent<Canvas>();
        var wasActive = canvas.enabled;

        if (canvas.enabled)
        {
            // Hiding the canvas keeps the options UI out of both captures. Several end-of-frame
            // waits give the change time to reach the rendered image.
            canvas.enabled = false;

            yield return Yield.WaitForEndOfFrame;
            yield return Yield.WaitForEndOfFrame;
            yield return Yield.WaitForEndOfFrame;
        }

        // A JSON snapshot of the in-memory options keeps the pending edits, because Load replaces
        // them with the saved ones.
        var currentSettings = Options.Instance.SaveJson();
        var newSettings = ScreenCapture.CaptureScreenshotAsTexture();

        Options.Instance.Load();
        Options.Instance.Apply();

        yield return Yield.WaitForEndOfFrame;
        yield return Yield.WaitForEndOfFrame;
        yield return Yield.WaitForEndOfFrame;

        var capture = ScreenCapture.CaptureScreenshotAsTexture();

        Options.Instance.LoadJson(currentSettings);
        Options.Instance.Apply();

        // The canvas is re-enabled only if it was visible before the preview started.
        if (wasActive)
        {
            canvas.enabled = true;
        }

        newSettings = SrgbToLinear(newSettings);
        capture = SrgbToLinear(capture);

        var window = GetComponentInParent<UiScreenManager>().Open(m_previewWindow).GetComponent<PreviewWindow>();
        window.Left = capture;
        window.Right = newSettings;
    }

    /// <summary>
    /// Graphics.CopyTexture copies the pixels unchanged into a new texture of the same size and
    /// format, created without mipmaps and with the linear flag false.
    /// </summary>
    private static Texture2D SrgbToLinear(Texture2D texture)
    {
        Texture2D result = new Texture2D(texture.width, texture.height, texture.format, false, false);
        Graphics.CopyTexture(texture, result);
        return result;
    }

    private struct ModeOption
    {
        public FullScreenMode Mode;
        public LocalizedString DisplayName;
    }
}
