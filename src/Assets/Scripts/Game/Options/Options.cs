/*
 * Holds the player's settings as a lazily created singleton ScriptableObject that is read from and
 * written to options.json in the persistent data folder. Most setters store the value and then
 * push it into the engine straight away (audio mixers, quality settings, the render pipeline,
 * camera components, input bindings, localization), while Apply pushes the stored settings
 * together after a load or reset. LoadJson marks the version as -1 before overwriting, so
 * OptionsCompatibility can tell a file without a version field and upgrade it. Detailed quality
 * setters set the custom-quality flag, which stops ApplyQuality from resetting them to the preset
 * captured for each quality level.
 */
using System;
using System.Globalization;
using System.IO;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class Options : ScriptableObject
{
    /// <summary>
    /// Stamped into every saved file. Files below 2 get their bindings rebuilt and files below 3
    /// get the HUD scale correction.
    /// </summary>
    public static readonly int CurrentVersion = 3;
    /// <summary>
    /// Initial render quality, and the index GetDefaultPipeline falls back to when it is given an
    /// out-of-range level.
    /// </summary>
    public static readonly int DefaultQuality = 3;

    /// <summary>
    /// Replaced wholesale by Reload and ResetOptions, so a reference taken from Instance earlier
    /// can go stale.
    /// </summary>
    private static Options m_instance;

    [SerializeField] private int m_fpsLimit;
    /// <summary>
    /// When false, ApplyQuality overwrites the detailed quality fields below with the preset of the
    /// chosen quality level.
    /// </summary>
    [SerializeField] private bool m_customQuality;
    [SerializeField] private int m_textureMipLimit;
    [SerializeField] private bool m_fahrenheit;
    [SerializeField] private InputHintMode m_inputHints;

    // Serialized through Json utility
    [SerializeField] private int m_version = CurrentVersion;
    /// <summary>
    /// Empty means no saved choice; LanguageCode then falls back to the defaults.
    /// </summary>
    [SerializeField] private string m_languageCode = string.Empty;
    [SerializeField] private Sensitivity m_mouseSensitivity = Sensitivity.One;
    [SerializeField] private Sensitivity m_cameraSensitivity = Sensitivity.One;
    [SerializeField] private float m_cameraAimSensitivity = .6f;
    [SerializeField] private DeadZone m_controllerLookDeadZone = DeadZone.Default;
    [SerializeField] private bool m_toggleSprint = true;
    [SerializeField] private bool m_toggleCrouch = true;
    [SerializeField] private bool m_toggleZoom = true;
    [SerializeField] private float m_audioVolume = 1f;
    [SerializeField] private float m_musicVolume = 1f;
    [SerializeField] private float m_uiVolume = 1f;
    [SerializeField, Tooltip("New name is WarningVolume")] private float m_notificationVolume = 1f;
    [SerializeField] private float m_fov = 75f;
    [SerializeField] private AntialiasOption m_antialiasing = AntialiasOption.SmaaMedium;
    [SerializeField] private bool m_vsync = true;
    [SerializeField] private int m_renderQuality = DefaultQuality;
    /// <summary>
    /// 0 turns main-light shadows off, 1 turns them on without soft shadows and 2 adds soft
    /// shadows, matching GetCurrentProfile and ApplyQuality.
    /// </summary>
    [SerializeField] private int m_shadowMode = 2;
    [SerializeField] private int m_shadowQuality = 1;
    /// <summary>
    /// A negative value disables the SSAO renderer feature. Otherwise the value picks the quality
    /// level whose SSAO settings are copied.
    /// </summary>
    [SerializeField] private int m_ssaoQuality = 2;
    /// <summary>
    /// 0 forces bloom to zero intensity, 1 uses the default intensity, and 2 or more also enables
    /// high-quality filtering.
    /// </summary>
    [SerializeField] private int m_bloomQuality = 2;
    [SerializeField] private float m_lod = 1f;
    [SerializeField] private float m_grassDensity = 1f;
    [SerializeField] private bool m_softParticles = true;
    [SerializeField] private bool m_analytics = true;
    [SerializeField] private InputBindingOverrideData[] m_inputBindings = EmptyArray<InputBindingOverrideData>.Value;
    [SerializeField] private bool m_sidebarHints = true;

    /// <summary>
    /// Public fields are serialized with the rest, but assigning them triggers nothing here. They
    /// only matter where other code reads them.
    /// </summary>
    public CinematicCameraMode CinematicCamera = CinematicCameraMode.Always;
    public int AutoSaveMinutes = 5;
    public float HeadBobAndShake = .7f;
    public bool ShowFps = true;
    public bool ShowHUD = true;
    public bool ShowHelp = true;
    public PickupNotificationsMode PickupNotifications = PickupNotificationsMode.Both;
    public float HudScale = 1f;

    // Default settings
    private static RenderProfile?[] m_defaultProfiles = new RenderProfile?[QualitySettings.count];
    /// <summary>
    /// When set, this is used for players with no saved language, ahead of the localization
    /// manager's own default.
    /// </summary>
    public static string DefaultLanguageCode = null;

    public static string Path => System.IO.Path.Combine(Application.persistentDataPath, "options.json");

    /// <summary>
    /// The first access creates and loads the settings but does not call Apply, so engine state is
    /// unchanged until something applies it.
    /// </summary>
    public static Options Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = CreateInstance<Options>();
                m_instance.Load();
            }

            return m_instance;
        }
    }

    public int Version => m_version;

    public bool Fahrenheit { get => m_fahrenheit; set => m_fahrenheit = value; }

    public Sensitivity MouseSensitivity { get => m_mouseSensitivity; set => m_mouseSensitivity = value; }

    public Sensitivity CameraSensitivity { get => m_cameraSensitivity; set => m_cameraSensitivity = value; }

    public float CameraAimSensitivity { get => m_cameraAimSensitivity; set => m_cameraAimSensitivity = value; }

    /// <summary>
    /// Scales aim sensitivity relative to the horizontal camera sensitivity. For example, .6 with
    /// an AbsoluteValue.x of 1.2 gives 0.5.
    /// </summary>
    public float CameraAimSensitivityMultiplier => m_cameraAimSensitivity / m_cameraSensitivity.AbsoluteValue.x;

    public DeadZone ControllerDeadZone { get => m_controllerLookDeadZone; set => m_controllerLookDeadZone = value; }

    public bool ToggleSprint { get => m_toggleSprint; set => m_toggleSprint = value; }

    public bool ToggleCrouch { get => m_toggleCrouch; set => m_toggleCrouch = value; }

    public bool ToggleZoom { get => m_toggleZoom; set => m_toggleZoom = value; }

    /// <summary>
    /// For example, 5 minutes gives 300 seconds, and 0 or less gives int.MaxValue as the interval.
    /// </summary>
    public int AutoSaveSeconds => AutoSaveMinutes <= 0 ? int.MaxValue : AutoSaveMinutes * 60;

    /// <summary>
    /// Each volume setter re-sends all four levels, not just the changed one.
    /// </summary>
    public float Volume { get => m_audioVolume; set { m_audioVolume = value;  ApplyVolume(); } }

    public float MusicVolume { get => m_musicVolume; set { m_musicVolume = value; ApplyVolume(); } }

    public float UiVolume { get => m_uiVolume; set { m_uiVolume = value; ApplyVolume(); } }

    public float WarningVolume { get => m_notificationVolume; set { m_notificationVolume = value; ApplyVolume(); } }

    /// <summary>
    /// Resolution order is the saved code, then the static DefaultLanguageCode, then
    /// LocalizationManager.DefaultLanguageCode.
    /// </summary>
    public string LanguageCode { get => string.IsNullOrEmpty(m_languageCode) ? DefaultLanguageCode ?? LocalizationManager.DefaultLanguageCode : m_languageCode; set { m_languageCode = value; ApplyLanguage(); } }

    /// <summary>
    /// The setter stores an array built from the reader and immediately reapplies the overrides to
    /// the input asset.
    /// </summary>
    public ArrayReader<InputBindingOverrideData> InputBindings { get => m_inputBindings; set { m_inputBindings = value.ToArray(); ApplyInputBindings(); } }

    public InputHintMode InputHints { get => m_inputHints; set { m_inputHints = value; Inputs.RaiseChanged(); } }

    public float Fov { get => m_fov; set { m_fov = value; ApplyCameraOptions(); } }

    public AntialiasOption Antialiasing { get => m_antialiasing; set { m_antialiasing = value; ApplyCameraOptions(); } }

    public bool VSync { get => m_vsync; set { m_vsync = value; ApplyVSync(); } }

    /// <summary>
    /// A negative limit means matching the display refresh rate (see ApplyFpsLimit).
    /// </summary>
    public int FpsLimit { get => m_fpsLimit; set { m_fpsLimit = value; ApplyFpsLimit(); } }

    public int RenderQuality => m_renderQuality;

    public bool CustomQuality => m_customQuality;

    /// <summary>
    /// This setter and the other detailed quality setters below ignore an unchanged value.
    /// Otherwise they mark the settings as custom, so the preset no longer overwrites them, and
    /// reapply quality.
    /// </summary>
    public int TextureMipLimit
    {
        get => m_textureMipLimit;
        set
        {
            if (m_textureMipLimit == value)
            {
                return;
            }

            m_textureMipLimit = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public int ShadowMode
    {
        get => m_shadowMode;
        set
        {
            if (m_shadowMode == value)
            {
                return;
            }

            m_shadowMode = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public int ShadowQuality
    {
        get => m_shadowQuality;
        set
        {
            if (m_shadowQuality == value)
            {
                return;
            }

            m_shadowQuality = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public int SsaoQuality
    {
        get => m_ssaoQuality;
        set
        {
            if (m_ssaoQuality == value)
            {
                return;
            }

            m_ssaoQuality = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public int BloomQuality
    {
        get => m_bloomQuality;
        set
        {
            if (m_bloomQuality == value)
            {
                return;
            }

            m_bloomQuality = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public float Lod
    {
        get => m_lod;
        set
        {
            if (m_lod == value)
            {
                return;
            }

            m_lod = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public float GrassDensity
    {
        get => m_grassDensity;
        set
        {
            if (m_grassDensity == value)
            {
                return;
            }

            m_grassDensity = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    public bool SoftParticles
    {
        get => m_softParticles;
        set
        {
            if (m_softParticles == value)
            {
                return;
            }

            m_softParticles = value;
            m_customQuality = true;
            ApplyQuality();
        }
    }

    /// <summary>
    /// Raises the requested LOD bias to a minimum that grows with FOV. At 75° the minimum is about
    /// 0.465, so a requested 1 stays 1 and a requested 0.3 becomes about 0.465.
    /// </summary>
    public float FovAdjustedLod => Mathf.Max(m_lod, CalculateMinimumLOD(m_fov));

    public bool Analytics
    {
        get => m_analytics;
        set
        {
            m_analytics = value;
            ApplyAnalytics();
        }
    }

    public bool SidebarHints { get => m_sidebarHints; set => m_sidebarHints = value; }

    /// <summary>
    /// With customQualitySettings false, ApplyQuality replaces every detailed quality field with
    /// that level's preset.
    /// </summary>
    public void SetRenderQuality(int quality, bool customQualitySettings)
    {
        m_renderQuality = quality;
        m_customQuality = customQualitySettings;
        ApplyQuality();
    }

    /// <summary>
    /// FindObjectsOfTypeAll also returns inactive CameraOptions objects, so disabled cameras are
    /// updated too.
    /// </summary>
    private void ApplyCameraOptions()
    {
        Debug.Log($"Applying Camera options: FOV: {m_fov}, LOD: {FovAdjustedLod} (requested was {m_lod})");

        QualitySettings.lodBias = FovAdjustedLod;

        var cameraOptionsObjects = Resources.FindObjectsOfTypeAll<CameraOptions>();
        foreach (var cameraOptions in cameraOptionsObjects)
        {
            cameraOptions.ApplyOptions();
        }
    }

    private void ApplyVSync()
    {
        QualitySettings.vSyncCount = m_vsync ? 1 : 0;
    }

    private void ApplyFpsLimit()
    {
        // The refresh rate is rounded up, so 59.94 Hz gives 60.
        int frameRate = Mathf.CeilToInt((float)Screen.currentResolution.refreshRateRatio.value);

        // A negative limit uses the refresh rate; any other value passes through as is.
        Application.targetFrameRate = m_fpsLimit < 0 ? frameRate : m_fpsLimit;
    }

    /// <summary>
    /// SetQualityLevel runs first so that the preset snapshot, taken on the first visit to a level,
    /// reads the level's untouched values. Every override is written after that, because switching
    /// levels replaces them.
    /// </summary>
    private void ApplyQuality()
    {
        int mipLimit;
        // Works from the graphics memory size in MB and also yields a minimum mip limit for
        // low-memory cards.
        float streamingBudget = GetStreamingBudget(SystemInfo.graphicsMemorySize, out mipLimit);

        Debug.Log($"Applying render quality: {m_renderQuality}, requested mip limit: {Math.Max(m_customQuality ? m_textureMipLimit : 0, mipLimit)}, streaming budget: {streamingBudget} MB, FOV: {m_fov}");

        QualitySettings.SetQualityLevel(m_renderQuality, true);

        // Find base pipeline
        var profile = m_defaultProfiles[m_renderQuality];
        if (profile == null)
        {
            profile = GetCurrentProfile();
            m_defaultProfiles[m_renderQuality] = profile;
        }

        if (!m_customQuality)
        {
            // Loading the preset into the fields makes the override steps below reproduce the
            // preset and lets the UI show the preset values.
            LoadProfile(profile.Value);
        }

        // The larger of the user's limit and the memory-based minimum wins. For example, a user
        // limit of 0 on a 1500 MB card gives 1.
        QualitySettings.globalTextureMipmapLimit = Math.Max(m_textureMipLimit, mipLimit);
        // A budget of 0 (6600 MB or more) switches mip streaming off; 1024 is still written so the
        // budget stays positive.
        QualitySettings.streamingMipmapsMemoryBudget = streamingBudget > 0 ? streamingBudget : 1024f;
        QualitySettings.streamingMipmapsActive = streamingBudget > 0;
        QualitySettings.lodBias = FovAdjustedLod;

        ApplyBloom();

        QualitySettings.terrainDetailDensityScale = m_grassDensity;

        // Apply all the overrides
        var renderingPipeline = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
        if (renderingPipeline != null)
        {
            // If we're modifying the base rendering pipeline, we need to clone it so the change does not stick
            if (renderingPipeline == profile.Value.Pipeline)
            {
                renderingPipeline = renderingPipeline.Clone();
                QualitySettings.renderPipeline = renderingPipeline;
            }

            // Shadow settings
            GetDefaultPipeline(m_shadowQuality).CopyShadowSettingsTo(renderingPipeline);
            // Shadow mode 1 or 2 enables the first two flags, and only mode 2 enables the third.
            renderingPipeline.SetShadows(m_shadowMode > 0, m_shadowMode > 0, m_shadowMode > 1);

            if (m_ssaoQuality >= 0)
            {
                GetDefaultPipeline(m_ssaoQuality).scriptableRenderer.CopySsaoSettingsTo(renderingPipeline.scriptableRenderer);
            }

            renderingPipeline.scriptableRenderer.EnableFeature(ScripableRendererExtensions.ScreenSpaceAmbientOcclusionRenderFeature, m_ssaoQuality >= 0);
        }
    }

    /// <summary>
    /// Snapshots the current quality level as a preset. Bloom is 1 for levels 0 and 1 and 2 above
    /// that, and shadow and SSAO quality are set to the level index, so GetDefaultPipeline later
    /// resolves back to this level's asset.
    /// </summary>
    private static RenderProfile GetCurrentProfile()
    {
        RenderProfile profile = default;
        profile.MipLimit = QualitySettings.globalTextureMipmapLimit;
        profile.LodBias = QualitySettings.lodBias;
        profile.Bloom = QualitySettings.GetQualityLevel() <= 1 ? 1 : 2;
        profile.GrassDensity = QualitySettings.terrainDetailDensityScale;
        profile.Pipeline = QualitySettings.renderPipeline as UniversalRenderPipelineAsset;
        profile.ShadowQuality = QualitySettings.GetQualityLevel();
        profile.ShadowMode = profile.Pipeline.supportsMainLightShadows ? profile.Pipeline.supportsSoftShadows ? 2 : 1 : 0;
        profile.SsaoQuality = QualitySettings.GetQualityLevel();

        return profile;
    }

    /// <summary>
    /// Writes the fields directly instead of through the setters, so the custom flag stays
    /// untouched and ApplyQuality is not re-entered.
    /// </summary>
    private void LoadProfile(RenderProfile profile)
    {
        m_textureMipLimit = profile.MipLimit;
        m_lod = profile.LodBias;
        m_bloomQuality = profile.Bloom;
        m_grassDensity = profile.GrassDensity;
        m_shadowQuality = profile.ShadowQuality;
        m_shadowMode = profile.ShadowMode;
        m_ssaoQuality = profile.SsaoQuality;
    }

    /// <summary>
    /// Prefers the cached preset asset, which is the unmodified pipeline, and otherwise asks
    /// QualitySettings for the level's asset. An index of -1, for example, becomes DefaultQuality
    /// (3).
    /// </summary>
    private static UniversalRenderPipelineAsset GetDefaultPipeline(int renderQuality)
    {
        if (renderQuality < 0 || renderQuality >= m_defaultProfiles.Length)
        {
            renderQuality = DefaultQuality;
        }

        var profile = m_defaultProfiles.At(renderQuality, default);
        var assetAt = profile?.Pipeline;
        if (assetAt == null)
        {
            assetAt = QualitySettings.GetRenderPipelineAssetAt(renderQuality) as UniversalRenderPipelineAsset;
        }

        return assetAt;
    }

    /// <summary>
    /// Touches every loaded VolumeProfile whose name contains "Base" and which has a Bloom
    /// component. At quality 0 the intensity override is enabled with 0; otherwise the override is
    /// turned off and the value reset to 1.29.
    /// </summary>
    private void ApplyBloom()
    {
        const float defaultIntensity = 1.29f;
        var profiles = Resources.FindObjectsOfTypeAll<VolumeProfile>();
        foreach (var volumeProfile in profiles)
        {
            if (volumeProfile.name.Contains("Base") && volumeProfile.TryGet(out Bloom bloom))
            {
                bloom.intensity.value = m_bloomQuality == 0 ? 0f : defaultIntensity;
                bloom.intensity.overrideState = m_bloomQuality == 0;
                bloom.highQualityFiltering.value = m_bloomQuality > 1;
            }
        }
    }

    /// <summary>
    /// The minimum is 0.35 at 60°, where the tangent ratio is 1, and grows with FOV; 90° gives
    /// about 0.606.
    /// </summary>
    private static float CalculateMinimumLOD(float fovDegrees) => .35f * Mathf.Tan(fovDegrees * .5f * Mathf.Deg2Rad) / Mathf.Tan(30 * Mathf.Deg2Rad);

    /// <summary>
    /// Thresholds are in MB of graphics memory. For example, 1024 MB gives 736 with a mip limit of
    /// 1, 2048 gives 1100, and 6600 or more gives 0, meaning no streaming budget.
    /// </summary>
    private float GetStreamingBudget(int vram, out int mipLimit)
    {
        mipLimit = 0;
        if (vram < 1940)
        {
            mipLimit = 1;
            return 736;
        }
        else if (vram < 2900)
        {
            return 1100;
        }
        else if (vram < 3400)
        {
            return 1650;
        }
        else if (vram < 4400)
        {
            return 2400;
        }
        else if (vram < 6600)
        {
            return 4000;
        }

        return 0;
    }

    private void ApplyVolume()
    {
        // A mixer group left unassigned is skipped through the null-conditional, while the master
        // level is linear and always set.
        GlobalConfig<AudioConfig>.Value.MusicGroup?.audioMixer.SetFloat("MusicVolume", MathUtil.LinearToDecibel(m_musicVolume));
        GlobalConfig<AudioConfig>.Value.UiGroup?.audioMixer.SetFloat("UiVolume", MathUtil.LinearToDecibel(m_uiVolume));
        GlobalConfig<AudioConfig>.Value.NotificationGroup?.audioMixer.SetFloat("NotificationVolume", MathUtil.LinearToDecibel(m_notificationVolume));

        AudioListener.volume = m_audioVolume;
    }

    public void ApplyLanguage()
    {
        LocalizationManager.SetLanguage(LanguageCode);
    }

    /// <summary>
    /// Only removes the analytics object when analytics is off; turning the option back on does not
    /// recreate it here.
    /// </summary>
    public void ApplyAnalytics()
    {
        if (!Analytics)
        {
            var analytics = FindFirstObjectByType<GameAnalytics>();
            if (analytics != null)
            {
                Destroy(analytics.gameObject);
            }
        }
    }

    private void ApplyInputBindings()
    {
        // The array goes through ArrayHelper.OrEmpty because the version-1 upgrade can leave it
        // null.
        GlobalConfig<InputActionAsset>.Value.ApplyBindingOverrides(ArrayHelper.OrEmpty(m_inputBindings), true);
        Inputs.RaiseChanged();
    }

    /// <summary>
    /// Pushes the stored settings to the engine. FOV and antialiasing are not sent to CameraOptions
    /// here; ApplyQuality only sets the FOV-adjusted LOD bias.
    /// </summary>
    [Button]
    public void Apply()
    {
        ApplyVolume();
        ApplyInputBindings();
        ApplyVSync();
        ApplyFpsLimit();
        ApplyQuality();
        ApplyLanguage();
        ApplyAnalytics();
    }

    /// <summary>
    /// Failures are logged rather than thrown. SaveJson stamps the current version into the output.
    /// </summary>
    [Button]
    public void Save()
    {
        try
        {
            File.WriteAllText(Path, SaveJson());
        }
        catch (Exception exception)
        {
            Debug.LogException(new ApplicationException("Error saving options", exception));
        }
    }

    /// <summary>
    /// Without a file, the field initializers plus the dynamic defaults stand. Read or parse errors
    /// are logged and leave whatever values were already set.
    /// </summary>
    [Button]
    public void Load()
    {
        try
        {
            if (File.Exists(Path))
            {
                LoadJson(File.ReadAllText(Path));
            }
            else
            {
                SetDynamicDefaults();
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(new ApplicationException("Error loading options", exception));
        }
    }

    private void SetDynamicDefaults()
    {
        // Defaults to Fahrenheit when the current region is unknown or not metric.
        m_fahrenheit = RegionInfo.CurrentRegion == null || !RegionInfo.CurrentRegion.IsMetric;
    }

    public string SaveJson()
    {
        m_version = CurrentVersion;
        return JsonUtility.ToJson(this, true);
    }

    public void LoadJson(string json)
    {
        // Runs before the overwrite so that a saved m_fahrenheit in the JSON takes precedence.
        SetDynamicDefaults();

        // FromJsonOverwrite leaves fields that are absent from the JSON untouched, so a file
        // without m_version reports -1 and receives every compatibility step.
        m_version = -1;
        JsonUtility.FromJsonOverwrite(json, this);
        // Passes the binding array by reference so the version-1 upgrade can replace it.
        OptionsCompatibility.ApplyCompatibility(this, json, ref m_inputBindings);
        // Stamped after the upgrades so Version reads as current from then on.
        m_version = CurrentVersion;
    }

    /// <summary>
    /// Discards unsaved in-memory changes by rebuilding from the file, then applies the result.
    /// </summary>
    public static void Reload()
    {
        m_instance = CreateInstance<Options>();
        m_instance.Load();
        m_instance.Apply();
    }

    /// <summary>
    /// Restores the defaults without reading the file. Nothing is written to disk until Save is
    /// called.
    /// </summary>
    public static void ResetOptions()
    {
        m_instance = CreateInstance<Options>();
        m_instance.SetDynamicDefaults();
        m_instance.Apply();
    }
}
