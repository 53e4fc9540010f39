using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using UnityEngine;
using TMPro;

using Newtonsoft.Json;

public class StartupSettings : LocalizedBehaviour
{
    [SerializeField]
    protected DrillshipDownloader m_drillshipDownloader;
    [NotNull]
    [SerializeField]
    protected TMP_Dropdown m_drillshipsDropdown;

    /// <summary>
    /// Keys are the only list the selected dropdown name is matched against in
    /// GetSelectedDrillshipPath.
    /// </summary>
    protected Dictionary<FileInfo, HashSet<GUID>> m_dataTrainUpgrades = new Dictionary<FileInfo, HashSet<GUID>>();
    protected AreaUIDefinition[] m_areas = EmptyArray<AreaUIDefinition>.Value;

    private static readonly string DrillsPath = Path.Combine(Application.streamingAssetsPath, "Drillships");

    protected override void Awake()
    {
        base.Awake();

        m_areas = GlobalConfig<CustomSettingsAreaConfig>.Value.Areas.ToArray();
    }

    private void OnEnable()
    {
        SubscribedItems.Changed += Refresh;

        Refresh();
    }

    private void OnDisable()
    {
        SubscribedItems.Changed -= Refresh;
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)  // Reinspect on focused in case user added/removed manually or downloaded
            SubscribedItems.Refresh();  // Faster than manually inspecting the newly added/removed ones
    }

    public void AddDrillshipToTrainUpgrades(FileInfo drillship)
    {
        try
        {
            using (StreamReader sr = new StreamReader(drillship.FullName))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                while (reader.ReadWithoutComments())
                {
                    // Inspect Components property at top level 
                    if (reader.TokenType == JsonToken.PropertyName)
                    {
                        // Any other property's value is skipped whole, so only names on the root
                        // object are compared.
                        if ((string)reader.Value == "Components")
                        {
                            var guids = new HashSet<GUID>(); // No duplicate GUIDs
                            FindDataTrainUpgrades(reader, guids);

                            // Only files with a Components property get an entry; others cannot be
                            // selected by name.
                            m_dataTrainUpgrades.Add(drillship, guids);
                            break; // Parsed out Components, a drillship file contains only one such property
                        }
                        else
                            reader.Skip();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // An unreadable or malformed file is logged and left out, and the other files are
            // still read.
            Debug.LogException(e);
        }
    }

    private static void FindDataTrainUpgrades(JsonTextReader reader, HashSet<GUID> guids)
    {
        // Array under Components
        int arrayDepth = reader.Depth; // We expect element depth to be +1 relative to this
        // Stops at the array's closing bracket; with no DataTrainUpgrades element, guids stays
        // empty but the file still gets an entry.
        while (reader.ReadWithoutComments() && (reader.TokenType != JsonToken.EndArray || reader.Depth != arrayDepth)) // While we are left to parse
        {
            // Await property name $type
            if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "$type")
            {
                // If it is, move to next and check if it is DataTrainUpgrades
                if (reader.ReadWithoutComments() && reader.TokenType == JsonToken.String && ((string)reader.Value).StartsWith(nameof(DataTrainUpgrades)))
                {
                    // Only the first DataTrainUpgrades component is read; any later one in the
                    // array is ignored.
                    GetUpgrades(reader, guids); // Non-recursively find GUIDs from upgrades
                    return;
                }
                else // Skip rest of array element
                {
                    // Reads until the depth drops below that of the $type value, which leaves the
                    // element holding it.
                    int depth = reader.Depth;
                    while (reader.Read() && depth <= reader.Depth);
                }
            }
        }
    }

    protected static void GetUpgrades(JsonTextReader reader, HashSet<GUID> guids)
    {
        // Any string token that parses as a GUID is collected, whatever property holds it; reading
        // stops at the first EndObject at any depth.
        while (reader.ReadWithoutComments() && reader.TokenType != JsonToken.EndObject) // While still inside the component and we are left to parse
        {
            if (reader.TokenType == JsonToken.String && GUID.TryParse((string)reader.Value, out GUID upgrade))
                guids.Add(upgrade); // Collect GUID
        }
    }

    private void GetCustomDrillships()  // Steam + Local
    {
        // Ensure there
        if (!Directory.Exists(DrillshipUploader.DrillshipsPath))
            Directory.CreateDirectory(DrillshipUploader.DrillshipsPath);
        
        DirectoryInfo dir = new DirectoryInfo(DrillshipUploader.DrillshipsPath);    // Directory with local drillships

        foreach (var directory in dir.GetDirectories())
        {
            foreach (var save in directory.GetFiles("*.save")) // Just in case any other files are here
            {
                AddDrillshipToTrainUpgrades(save);  // Also check their components for DataTrainUpgrades since they can be used through mods
            }
        }
    }

    private void GetNativeDrillships()    // Natively provided
    {
        // Clearing here is the only reset, so this must run before GetCustomDrillships.
        m_dataTrainUpgrades.Clear();

        DirectoryInfo dir;
        FileInfo[] files;
        try
        {
            dir = new DirectoryInfo(DrillsPath);   // Directory with stock/mod drillships (without subscribed)
            files = dir.GetFiles("*.save");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // The map stays empty, and custom drillships are still added afterwards.
            return;
        }

        foreach (var drillship in files)
        {
            AddDrillshipToTrainUpgrades(drillship);
        }
    }

    // Natively provided + custom
    private void ExtractDataTrainUpgrades()
    {
        GetNativeDrillships();
        // Order matters: the native pass clears the map, and the custom pass only adds to it.
        GetCustomDrillships();
    }

    private void DownloadSubscribedCustomDrillships()
    {
        if (m_drillshipDownloader != null)
            m_drillshipDownloader.DownloadSubscribedDrillships(OnCustomDrillshipsDownloaded);   // Done async
    }

    public virtual void OnCustomDrillshipsDownloaded()
    {
        ExtractDataTrainUpgrades(); // Complete list of possible upgrades + from custom drillships

        // Resets to the first option when the selected index is beyond the current options.
        if (m_drillshipsDropdown.value >= m_drillshipsDropdown.options.Count) // Incrementally added
            ResetSettings();
    }

    public virtual StartupGameSettings CreateGameStartSettings()
    {
        return new StartupGameSettings
        {
            DrillshipPath = GetSelectedDrillshipPath(),
        };
    }

    public virtual void SaveSettings(ref StartupGameSettings settings)
    {
        settings.DrillshipPath = GetSelectedDrillshipPath();
    }

    public virtual void LoadSettings(StartupGameSettings settings) { }

    public virtual void ResetSettings()
    {
        m_drillshipsDropdown.value = 0;
    }

    public string GetSelectedDrillshipPath()
    {
        try
        {
            var name = m_drillshipsDropdown.options[m_drillshipsDropdown.value];
            // First() throws when no file matches; the catch turns that and a bad index into null.
            var scenePath = m_dataTrainUpgrades.Where(s => Path.GetFileNameWithoutExtension(s.Key.FullName) == name.text).First().Key.FullName; // By name
            return scenePath;
        }
        catch { return null; }
    }

    public void Apply()
    {
        StartupGameSettings.Current = CreateGameStartSettings();
    }

    public bool CheckDependencies()
    {
        // Nothing to check, so starting is allowed.
        if (GetSelectedDrillshipPath() == null || m_drillshipDownloader == null) // No known drillship selected or no downloader assigned
            return true;

        FileInfo selectedDrillship = new FileInfo(GetSelectedDrillshipPath());
        ModId[] missingDependencies = m_drillshipDownloader.GetDependencies(selectedDrillship);

        if (missingDependencies.Length > 0)
            m_drillshipDownloader.OfferToDownloadDependencies(missingDependencies);

        // False means a download offer was shown for the missing dependencies.
        return missingDependencies.Length == 0;
    }

    public virtual void Refresh()
    {
        DownloadSubscribedCustomDrillships(); // This also extracts on completion
        // Extraction runs now with what is on disk and again once the download completes.
        ExtractDataTrainUpgrades();
    }

    protected override void Localize(LocalizationProcessor handler) { }
}
