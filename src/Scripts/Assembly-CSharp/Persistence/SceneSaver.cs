/*
 * Captures the running scene into a DataSaveGame and rebuilds the scene from one. The static Save
 * and Load create a fresh PersistentContext and pass it a default SceneSaver, and the context
 * calls back into the interface Save and Load. Saving records base scene data, dynamic objects,
 * ore deposits, scene objects, players and the island, then has the context validate references.
 * Loading restores players first, then clears existing dynamic objects and deposits before
 * recreating them from the data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

// Responsible for saving and loading the game. Static wrapper for a non static implementation for easier debugging and testing.
// Uses a context to track objects no longer present between saving and loading, and insert those if they are later referenced.
public struct SceneSaver : IPersistentSaver<DataSaveGame>
{
    public static DataSaveGame Save()
    {
        var save = new DataSaveGame();
        new PersistentContext().Save<SceneSaver, DataSaveGame>(default, ref save);
        return save;
    }

    public static void Load(DataSaveGame save)
    {
        new PersistentContext().Load<SceneSaver, DataSaveGame>(default, save);
    }

    /// <summary>
    /// The interface Save passes false for saveStartupSettings, so game saves keep only the current
    /// settings.
    /// </summary>
    public static void SaveBase(DataSceneBase baseData, string sceneName, Settings settings, bool saveStartupSettings)
    {
        baseData.Scene = sceneName;
        baseData.Version = Application.version;
        baseData.Settings = settings.Save(saveStartupSettings);
    }
    
    // Called by the context on saving
    void IPersistentSaver<DataSaveGame>.Save(ref DataSaveGame data)
    {
        SaveBase(data, SceneManager.GetActiveScene().name, Settings.Current, false);

        // Without an active server, SavePlayers stores only the local player, and this tag marks
        // such saves.
        if (!NetworkServer.active)
            data.DebugInfo = "Client-side save";

        data.Objects    = SaveDynamicObjects();
        data.OreDeposits = SaveSceneObjects<RegenerationLocation>();
        data.SceneObjects = SaveSceneObjects<PersistentSceneObject>();
        data.Players    = SavePlayers();
        // With no island present, data.Island stays null, and Load restores the island only when
        // one exists.
        data.Island     = Island.Current == null ? null : Island.Current.gameObject.Save("Island");
        // This runs after every section is written, so references between sections can all be
        // checked.
        PersistentContext.Current.ValidateSavedReferences();
    }

    // Called by the context on loading
    void IPersistentSaver<DataSaveGame>.Load(DataSaveGame data)
    {
        LoadPlayers(data.Players);
        // Existing dynamic objects must be removed before LoadDynamicGameObjects, or the scene
        // would hold both the old and the recreated copies.
        DestroyGameObjects<PersistentDynamicObject>();
        IslandDepositRegeneration.WipeDeposits();
        LoadDynamicGameObjects(data.Objects);
        LoadSceneObjects(data.OreDeposits);
        LoadSceneObjects(data.SceneObjects);
        if (Island.Current != null)
            Island.Current.gameObject.Load(data.Island);
    }

    void IPersistentSaver<DataSaveGame>.LateLoad(DataSaveGame data)
    {
    }

    public List<DataSceneObject> SaveSceneObjects<T>() where T : Component
    {
        var components  = new List<T>();
        var objects     = new List<DataSceneObject>();
        
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);

            if (!scene.isLoaded)
                continue;

            foreach (var root in scene.GetRootGameObjects())
            {
                // The list overload refills components for each root, so one list is reused across
                // roots. The true argument also collects components on inactive objects.
                root.GetComponentsInChildren(true, components);
                
                foreach (var component in components)
                {
                    var data = component.gameObject.SaveSceneObject();

                    // Entries that return null or report ShouldSave as false are left out of the
                    // save.
                    if (data != null && data.ShouldSave)
                        objects.Add(data);
                }
            }
        }

        return objects;
    }

    public void LoadSceneObjects(List<DataSceneObject> objects)
    {
        if (objects == null)
            return;

        foreach (var item in objects)
            item.LoadSceneObject();
    }

    List<T> FindObjects<T>() where T : Component
    {
        var components = new List<T>();

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);

            if (!scene.isLoaded)
                continue;

            foreach (var root in scene.GetRootGameObjects())
                components.AddRange(root.GetComponentsInChildren<T>(true));
        }

        return components;
    }

    public List<DataDynamicGameObject> SaveDynamicObjects()
    {
        var objects = FindObjects<PersistentDynamicObject>();

        var data = new List<DataDynamicGameObject>(objects.Count);
        
        foreach (var item in objects)
        {
            var result = PersistentDynamicObject.Save(item);

            if (result != null && result.ShouldSave)
                data.Add(result);
        }
        return data;
    }

    public void DestroyGameObjects<T>() where T : Component
    {
        // FindObjectsByType without an inactive flag returns only active objects, unlike
        // FindObjects above.
        foreach (var item in GameObject.FindObjectsByType<T>(FindObjectsSortMode.None))
        {
            // Destroy is deferred to the end of the frame, so deactivating first stops the object
            // from acting in the meantime.
            item.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(item.gameObject);
        }
    }

    public void LoadDynamicGameObjects(List<DataDynamicGameObject> data)
    {
        foreach(var item in data.OrEmpty())
            PersistentDynamicObject.Load(item);
    }

    public List<DataGameObject> SavePlayers()
    {
        var players = new List<DataGameObject>();

        if (NetworkServer.active)
        {
            foreach (var item in Player.AllPlayers)
            {
                // ReferenceEquals separates a destroyed Unity object, which compares equal to null
                // but is still a reference, from a truly null entry.
                if (item.Value != null)
                    players.Add(item.Value.gameObject.Save(item.Key));
                else
                    Debug.LogError("Error saving player, player deleted: " + item.Key + ", " + (ReferenceEquals(item.Value, null) ? "<null>" : item.Value.Name));
            }
        }
        else if (Player.Local.TryGetComponentSafe(out Player player))
        {
            // Assigning the id "local" keeps the player's Id the same as the key used for the
            // saved data.
            player.AssignId("local");
            players.Add(player.gameObject.Save("local"));
        }
        return players;
    }

    void LoadPlayers(List<DataGameObject> players)
    {
        // A StartMultiplayer must exist in the scene, or this line throws before any player is
        // loaded.
        var prefab = GameObject.FindFirstObjectByType<StartMultiplayer>().Manager.playerPrefab;

        Player.AllPlayers.Clear();
        foreach (var item in players)
        {
            // The clone starts disabled so the saved data is applied before the player activates.
            // It is enabled only if it was saved enabled.
            var clone = prefab.InstantiateDisabled();
            var player = clone.GetComponent<Player>();
            Player.RaiseInstantiated(player);

            clone.gameObject.Load(item);

            // The registry key is read after Load, so it reflects the player's Id once the saved
            // data has been applied.
            Player.AllPlayers[player.Id] = player;
            if (item.IsEnabled)
                player.gameObject.SetActive(true);
        }
    }
}
