/*
 * Builds the lookup tables that map item definitions, item prefabs and UI definitions to network
 * ids. Items is created first because the grid module and subpart collections are built from its
 * Definitions.
 */
using System;
using UnityEngine;

public class NetworkResources : RuntimeAssetCache<NetworkResources>
{
    public readonly NetworkDefinitionCollection<ItemDefinition> Items;
    public readonly NetworkPrefabCollection<GridModule> GridModules;
    public readonly NetworkPrefabCollection<Subpart> Subparts;
    public readonly NetworkDefinitionCollection<UiKillDefinition> UiKillDefinitions;
    public readonly NetworkDefinitionCollection<UiHitDefinition> UiHitDefinitions;

    public NetworkResources()
    {
        Items = new NetworkDefinitionCollection<ItemDefinition>();
        GridModules = new NetworkPrefabCollection<GridModule>(Items.Definitions);
        Subparts = new NetworkPrefabCollection<Subpart>(Items.Definitions);
        UiKillDefinitions = new NetworkDefinitionCollection<UiKillDefinition>();
        UiHitDefinitions = new NetworkDefinitionCollection<UiHitDefinition>();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        // Runs before the first scene loads and reads the inherited Version.
        GC.KeepAlive(Version);
    }
}
