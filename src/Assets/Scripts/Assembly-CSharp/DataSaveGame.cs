/*
 * Top-level save data: the island, players, dynamic objects, lava sources, ore deposits and scene
 * objects, each in its own list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class DataSaveGame : DataSceneBase
{
    public DataGameObject Island;

    public List<DataGameObject> Players;

    public List<DataDynamicGameObject> Objects;

    public List<DataSceneObject> LavaSources;

    public List<DataSceneObject> OreDeposits;

    public List<DataSceneObject> SceneObjects;
}
