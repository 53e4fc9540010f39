/*
 * Replaces Unity's resource loading so that requests for TextMeshPro, water and GameAnalytics
 * settings are answered from GlobalConfig. Every other request goes to the default loader. The
 * override is installed once assemblies have loaded, before the first scene.
 */
using UnityEngine;

public class DorvoriaResourceLoader : ResourcesAPI
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    static void Init()
    {
        overrideAPI = new DorvoriaResourceLoader();
    }

    protected override Object Load(string path, System.Type systemTypeInstance)
    {
        if(TryLoadSettings(systemTypeInstance, out TMPro.TMP_Settings tmpSettings))
            return tmpSettings;
        
        if(TryLoadSettings(systemTypeInstance, out WaterSystem.Settings.WaterProjectSettings waterSettings))
            return waterSettings;

        if(TryLoadSettings(systemTypeInstance, out GameAnalyticsSDK.Setup.Settings analyticsSettings))
        {
            // In a player build, every entry of the settings' build list is set to the running
            // application's version before the settings are returned.
            if(!Application.isEditor)
            {
                // Workaround for GA_SDK build version, so it doesn't need manual update and ignores LiveOps builds
                for(int i = 0; i < analyticsSettings.Build.Count; ++i)
                    analyticsSettings.Build[i] = Application.version;
            }

            return analyticsSettings;
        }

        // Also reached when one of the three types is requested but GlobalConfig holds no value
        // for it.
        return base.Load(path, systemTypeInstance);
    }

    /// <summary>
    /// Matches only the exact requested type, not subclasses. It returns false when the type
    /// differs or when GlobalConfig holds nothing, which lets Load fall through to the next check.
    /// </summary>
    static bool TryLoadSettings<T>(System.Type systemTypeInstance, out T settings) where T : Object
    {
        if(systemTypeInstance == typeof(T))
        {
            settings = GlobalConfig<T>.Value;
            return settings != null;
        }

        settings = default;
        return false;
    }
}
