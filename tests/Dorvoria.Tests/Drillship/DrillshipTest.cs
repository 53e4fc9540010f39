using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Drillship
{
    // A drillship joined as its prefab is (train, wagons, upgrades, core, runtime, hull temperature) with one segment whose
    // grid holds the modules, standing deployed at a landing site; the server runs, as on the game's host.
    public abstract class DrillshipTest : SceneTest
    {
        private readonly List<Object> m_assets = new List<Object>();
        protected GameObject Root;
        protected Train Train;
        protected TrainWagons Wagons;
        protected TrainUpgrades Upgrades;
        protected TrainCore Core;
        protected GridContainer Grid;
        protected LandingSite Site;

        protected DrillshipTest() => NetworkServer.Listen(0);

        protected T Asset<T>(params object[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = typeof(T).Name;
            Set(asset, fields);
            m_assets.Add(asset);
            return asset;
        }

        protected static T Set<T>(T target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2)
            {
                FieldInfo field = null;
                for (var type = target.GetType(); field == null; type = type.BaseType)
                    field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                field.SetValue(target, fields[i + 1]);
            }
            return target;
        }

        protected LandingSite NewSite(string name, Vector3 position)
        {
            var node = New(name);
            node.transform.position = position;
            var site = Add<LandingSite>(New("Site", node), "m_node", Add<CellNode>(node));
            node.SetActive(true);
            return site;
        }

        // Not active until Activate: tests set the upgrades and add modules first.
        protected void Build()
        {
            Site = NewSite("Island", Vector3.zero);
            Root = New("Drillship");
            Root.AddComponent<NetworkIdentity>();
            var events = Add<GameObjectEvents>(Root);
            Upgrades = Add<TrainUpgrades>(Root, "m_events", events, "m_core", Asset<TrainCoreItemDefinition>(),
                "m_tracks", Asset<TrainTracksItemDefinition>("SurfaceMovementSpeed", 600f), "m_engine", Asset<TrainEngineItemDefinition>(),
                "m_hull", Asset<TrainHullItemDefinition>("TemperatureFlow", 60f), "m_drill", Asset<TrainDrillItemDefinition>());
            Core = Add<TrainCore>(Root, "m_upgrades", Upgrades);
            Train = Add<Train>(Root, "m_upgrades", Upgrades, "m_location", Site, "m_hasFinished", true);
            var travel = Add<TrainTravel>(Root, "m_train", Train, "m_upgrades", Upgrades);
            travel.enabled = false;
            Wagons = Add<TrainWagons>(Root, "m_train", Train, "m_core", Core, "m_definition", Asset<TrainWagonSetup>());
            Set(Train, "m_wagons", Wagons, "m_travel", travel);
            Add<TrainRuntime>(Root, "m_upgrades", Upgrades, "m_drillship", Wagons);
            Set(travel, "m_temperature", Add<DrillshipTemperature>(Root, "m_upgrades", Upgrades, "m_drillship", Wagons));
            Grid = Segment(New("Segment", Root)).Grid;
        }

        protected Wagon Segment(GameObject segment)
        {
            var effects = Add<WagonEffects>(segment, "m_deployEffect", New("Deploy", segment).AddComponent<PlayableDirector>(),
                "m_packEffect", New("Pack", segment).AddComponent<PlayableDirector>());
            var grid = Add<GridContainer>(New("Grid", segment));
            Add<GridHealth>(grid.gameObject, "m_container", grid);
            return Add<Wagon>(segment, "m_identity", segment.AddComponent<NetworkIdentity>(), "m_grid", grid, "m_effects", effects);
        }

        // Active and spawned on the server (in its first frame).
        protected void Activate()
        {
            Root.SetActive(true);
            RunFrames(1);
        }

        // A module prefab of a new item (active, as prefab assets are): size in grid cubes, exterior side (none for an interior
        // module), health, other components.
        protected GridModule ModulePrefab(string name, int size = 4, AxisFlags exterior = AxisFlags.Undefined, int hp = 0, System.Action<GridModule> add = null)
        {
            var go = New(name);
            var module = Add<GridModule>(go, "SizeX", size, "SizeY", size, "SizeZ", size, "ExteriorDirection", exterior);
            module.Item = Asset<ItemDefinition>("Prefabs", new ItemObject[] { module });
            if (hp > 0)
                Add<DrillshipObjectHealth>(go, "m_events", Add<GameObjectEvents>(go), "m_maxHp", hp);
            add?.Invoke(module);
            go.SetActive(true);
            return module;
        }

        protected GridModule Spawn(GridModule prefab, int x, int y, int z, int rotation = 0) =>
            GridModule.Spawn(prefab, Grid.transform, new GridPlacement(x, y, z, rotation));

        protected static void Damage(Component target, float damage) =>
            target.gameObject.Raise(new DamageEvent(damage, DamageType.Unknown, Vector3.zero, Vector3.up, null));

        public override void Dispose()
        {
            base.Dispose();
            foreach (var asset in m_assets)
                Object.DestroyImmediate(asset);
            NetworkServer.Shutdown();
        }
    }
}
