/*
 * Publishes a drillship to the workshop. It writes a standalone save of the drillship's game
 * object and a PNG thumbnail into a folder named after it under the persistent data path. It then
 * starts a LocalMods upload with the caller's tags plus "Drillships". Active mods whose data
 * bundles define any item on the drillship become dependencies, both on the workshop item and in
 * the save data. The upload result is passed on to the caller's callback.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.Persistence;
using Steamworks;
using UnityEngine;

public static class DrillshipUploader
{
    public static readonly string DrillshipsPath = Path.Combine(Application.persistentDataPath, "Drillships");
    public static readonly string DrillshipTag = "Drillships";

    public static void UploadDrillship(TrainRuntime drillship, string drillShipName, string description,
        string[] userTags, Texture2D thumbnail, System.Action<LocalMods.UpdateInfo> uploadCallback)
    {
        // drillShipName is used directly as a folder and file name; the upload UI strips it with
        // its regex before calling here.
        var drillShipPath = Path.Combine(DrillshipsPath, drillShipName);

        if (!Directory.Exists(DrillshipsPath))
            Directory.CreateDirectory(DrillshipsPath);

        if (!Directory.Exists(drillShipPath))
            Directory.CreateDirectory(drillShipPath);

        var tagsList = userTags.ToList();
        tagsList.Add(DrillshipTag);

        var dependencies = GetDependencies(drillship);

        var item = new WorkshopItem
        {
            Title = drillShipName,
            Tags = tagsList.ToArray(),
            Preview = thumbnail,
            Dependencies = dependencies,
            Description = description,
            LocalDir = drillShipPath,
            Path = drillShipPath,
            Visibility = ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic
        };

        var data = DataExportedGameObject.FromGameObject(drillship.gameObject.SaveStandalone(drillship.name));
        // Stored as serialized mod ids joined by ", ", with string.Empty passed as the fallback
        // value.
        data.Dependencies = dependencies.Select(s => ModId.Serialize(s)).JoinStringOrDefault(", ", string.Empty);

        data.WriteToFile(drillShipPath + "/" + drillShipName + ".save");
        File.WriteAllBytes(drillShipPath + "/.thumb.png", thumbnail.EncodeToPNG());


        LocalMods.Upload(WorkshopUtils.CreateUpload(item, "Drillship"), null, info =>
        {
            uploadCallback.Invoke(info);
        });
    }

    private static ModId[] GetDependencies(TrainRuntime drillship)
    {
        List<ModId> mods = new List<ModId>();
        // A set keeps lookups cheap while every asset of every active mod is scanned.
        var objects = drillship.ObjectItems.Keys.ToHashSet();

        foreach (var mod in ModManager.ActiveMods)
        {
            if (CheckModDependency(mod, objects))
            {
                mods.Add(mod.Id);
            }
        }

        return mods.ToArray();
    }

    private static bool CheckModDependency(Mod mod, HashSet<ItemDefinition> objects)
    {
        foreach (var dataBundle in mod.DataBundles)
        {
            foreach (var asset in dataBundle.Assets)
            {
                if (asset is ItemDefinition itemDefinition)
                {
                    if (objects.Contains(itemDefinition))
                    {
                        // One matching item is enough to make the mod a dependency.
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
