/*
 * Base class for mod entry points. Each instance takes its owning Mod from GameModInitContext when
 * it is constructed and exposes overridable hooks that do nothing by default. It also offers
 * helpers that derive stable GUIDs from the mod's unique id and register Definitions and prefabs
 * with RuntimeAssetDatabase. A Definition also goes into NetworkDefinitions.LocalDefinitions when
 * its owner's multiplayer mode is local. The obsolete overloads pass a null owner, so their
 * Definitions never reach that list.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public abstract class GameMod
{
    public readonly Mod Owner;

    static GameMod()
    {
    }

    public GameMod()
    {
        // Owner is set properly only when the instance is built inside
        // GameModInitContext.CreateInstance; built anywhere else, it gets whatever Current holds
        // at that moment.
        Owner = GameModInitContext.Current;
    }

    public virtual void Load()
    {
    }

    public virtual void OnMainMenuLoaded(Scene mainMenuScene)
    {
    }

    public virtual void OnGameLoading(Scene gameScene, AsyncOperation gameSceneLoadOperation)
    {
    }

    public virtual void OnGameLoaded(Scene gameScene)
    {
    }

    public virtual void OnInitData()
    {
    }

    public string PersistentDataDir => Owner.PersistentDataDir;

    public GUID CreateGuid(string name, string group = "")
    {
        // The mod id is hashed into every GUID so that equal names from different mods give
        // different ids, so a null or empty id is rejected.
        if (string.IsNullOrEmpty(Owner.Manifest.UniqueModId))
        {
            throw new InvalidOperationException("Owner.Manifest.UniqueModId is null or empty");
        }

        // The same mod id, name and group always hash to the same GUID, and group separates equal
        // names: ("Red", "Paint") and ("Red", "Decal") give different GUIDs.
        var hash = new Hash128();
        hash.Append(Owner.Manifest.UniqueModId);
        hash.Append(name);
        hash.Append(group);
        return (GUID)hash;
    }

    public static T CreateAndRegister<T>(GUID guid, GameMod owner) where T : Definition
    {
        if (!guid.IsValid)
        {
            throw new ArgumentException("Invalid guid, non-zero guid is required");
        }

        var res = Definition.Create<T>(guid);
        RegisterAsset(res, owner);
        return res;
    }

    public static T CreateAndRegister<T>(string guidString, GameMod owner) where T : Definition
    {
        var guid = GUID.Parse(guidString);
        if (!guid.IsValid)
        {
            throw new ArgumentException("Invalid guid string, use guid string without any separators");
        }

        return CreateAndRegister<T>(guid, owner);
    }

    public static void RegisterAsset(Definition definition, GameMod owner)
    {
        // A null owner skips the local-definitions list; this is what the obsolete overloads rely
        // on.
        if (owner != null && owner.Owner.Manifest.MultiplayerMode.IsLocal())
        {
            NetworkDefinitions.LocalDefinitions.Add(definition);
        }

        RuntimeAssetDatabase.Add(definition);
    }

    public static void RegisterAsset(ExposedPrefab prefab, GameMod owner)
    {
        // The owner argument is not used for prefabs.
        RuntimeAssetDatabase.Add(prefab);
    }

    [Obsolete("Use overload with GameMod argument")]
    public static T CreateAndRegister<T>(GUID guid) where T : Definition
    {
        return CreateAndRegister<T>(guid, owner: null);
    }

    [Obsolete("Use overload with GameMod argument")]
    public static T CreateAndRegister<T>(string guidString) where T : Definition
    {
        return CreateAndRegister<T>(guidString, owner: null);
    }

    [Obsolete("Use overload with GameMod argument")]
    public static void RegisterAsset(Definition definition)
    {
        RegisterAsset(definition, owner: null);
    }

    [Obsolete("Use overload with GameMod argument")]
    public static void RegisterAsset(ExposedPrefab prefab)
    {
        RegisterAsset(prefab, owner: null);
    }
}
