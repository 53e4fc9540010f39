/*
 * Sets up the shared drillship for the drillship tests and checks the grid modules placed in it.
 * DrillshipTest starts a server in its constructor. Build wires the train, wagons, upgrades, core,
 * runtime and temperature onto an inactive Root with one segment. Activate switches Root on and
 * runs one frame. Assets made through Asset are tracked and destroyed in Dispose before the server
 * shuts down. ModuleTests builds and activates in its constructor. It then spawns module prefabs
 * at grid placements and checks occupancy, placement rules, saving and loading, damage, wrecks and
 * armor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Playables;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Drillship
{
    // A drillship joined as its prefab is (train, wagons, upgrades, core, runtime, hull temperature) with one segment whose
    // grid holds the modules, standing deployed at a landing site; the server runs, as on the game's host.
    public abstract class DrillshipTest : SceneTest
    {
        /// <summary>
        /// ScriptableObject instances belong to no scene, so each one made by Asset is kept here
        /// and destroyed explicitly in Dispose.
        /// </summary>
        private readonly List<Object> m_assets = new List<Object>();
        protected GameObject Root;
        protected Train Train;
        protected TrainWagons Wagons;
        protected TrainUpgrades Upgrades;
        protected TrainCore Core;
        protected GridContainer Grid;
        protected LandingSite Site;

        /// <summary>
        /// The server listens before any derived constructor or test code runs, so spawning in
        /// Build, Activate and the tests has a server.
        /// </summary>
        protected DrillshipTest() => NetworkServer.Listen(0);

        protected T Asset<T>(params object[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            // The asset is named after its type, so two assets of one type share a name.
            asset.name = typeof(T).Name;
            // The name and value pairs are applied before the asset is tracked and returned.
            Set(asset, fields);
            m_assets.Add(asset);
            return asset;
        }

        protected LandingSite NewSite(string name, Vector3 position)
        {
            var node = New(name);
            node.transform.position = position;
            // The LandingSite sits on a child called Site and refers to the CellNode on its
            // parent. The tests reach that node as Site.transform.parent.
            var site = Add<LandingSite>(New("Site", node), "m_node", Add<CellNode>(node));
            // Unlike Root, the node is active at once, so sites exist before Activate.
            node.SetActive(true);
            return site;
        }

        // Not active until Activate: tests set the upgrades and add modules first.
        protected void Build()
        {
            // The home site stands at the origin, and Train's m_location below points to it.
            Site = NewSite("Island", Vector3.zero);
            Root = New("Drillship");
            Root.AddComponent<NetworkIdentity>();
            var events = Add<GameObjectEvents>(Root);
            // Each of the five upgrade slots gets its own asset. Only the tracks set a value: a
            // surface speed of 600. TrainTests reads and replaces these through Upgrades.
            Upgrades = Add<TrainUpgrades>(Root, "m_events", events, "m_core", Asset<TrainCoreItemDefinition>(),
                "m_tracks", Asset<TrainTracksItemDefinition>("SurfaceMovementSpeed", 600f), "m_engine", Asset<TrainEngineItemDefinition>(),
                "m_hull", Asset<TrainHullItemDefinition>(), "m_drill", Asset<TrainDrillItemDefinition>());
            Core = Add<TrainCore>(Root, "m_upgrades", Upgrades);
            // The train starts with the site as its location and is marked finished.
            Train = Add<Train>(Root, "m_upgrades", Upgrades, "m_location", Site, "m_hasFinished", true);
            var travel = Add<TrainTravel>(Root, "m_train", Train, "m_upgrades", Upgrades);
            travel.enabled = false;
            Wagons = Add<TrainWagons>(Root, "m_train", Train, "m_core", Core, "m_definition", Asset<TrainWagonSetup>());
            // Train and wagons refer to each other, so the train's wagon and travel fields are set
            // once both exist.
            Set(Train, "m_wagons", Wagons, "m_travel", travel);
            Add<TrainRuntime>(Root, "m_upgrades", Upgrades, "m_drillship", Wagons);
            // The temperature component is created and handed to travel in one step. Tests find it
            // again with Root.GetComponent.
            Set(travel, "m_temperature", Add<DrillshipTemperature>(Root, "m_upgrades", Upgrades, "m_drillship", Wagons));
            // Grid is the grid of this first segment, and module spawns in the tests go into it.
            Grid = Segment(New("Segment", Root)).Grid;
        }

        protected Wagon Segment(GameObject segment)
        {
            // The deploy and pack effects are empty PlayableDirectors on child objects of the
            // segment.
            var effects = Add<WagonEffects>(segment, "m_deployEffect", New("Deploy", segment).AddComponent<PlayableDirector>(),
                "m_packEffect", New("Pack", segment).AddComponent<PlayableDirector>());
            var grid = Add<GridContainer>(New("Grid", segment));
            Add<GridHealth>(grid.gameObject, "m_container", grid);
            // Each segment gets its own NetworkIdentity and a grid with GridHealth. TrainTests
            // also builds segment prefabs with this method.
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
            // Each prefab gets its own item whose Prefabs list holds just this module. The variant
            // test replaces that list.
            module.Item = Asset<ItemDefinition>("Prefabs", new ItemObject[] { module });
            // Health is added only for a positive hp. With the default of 0, the module has no
            // DrillshipObjectHealth.
            if (hp > 0)
                Add<DrillshipObjectHealth>(go, "m_events", Add<GameObjectEvents>(go), "m_maxHp", hp);
            // The extra components are added before SetActive, so they exist when the prefab turns
            // active.
            add?.Invoke(module);
            go.SetActive(true);
            return module;
        }

        /// <summary>
        /// Positions are in grid cells and the rotation is in quarter turns: a rotation of 2 turns
        /// the module around.
        /// </summary>
        protected GridModule Spawn(GridModule prefab, int x, int y, int z, int rotation = 0) =>
            GridModule.Spawn(prefab, Grid.transform, new GridPlacement(x, y, z, rotation));

        protected static void Damage(Component target, float damage) =>
            target.gameObject.Raise(new DamageEvent(damage, DamageType.Unknown, Vector3.zero, Vector3.up, null));

        public override void Dispose()
        {
            // The base is disposed first, then the tracked assets are destroyed at once, and the
            // server shuts down last.
            base.Dispose();
            foreach (var asset in m_assets)
                Object.DestroyImmediate(asset);
            NetworkServer.Shutdown();
        }
    }

    // Modules in the drillship's grids: building and removing them, the placement rules, saving the grid, damage and destruction.
    [Collection("Engine")]
    public class ModuleTests : DrillshipTest
    {
        public ModuleTests()
        {
            // Unlike the other test classes, this one has the drillship live before each test body
            // runs.
            Build();
            Activate();
        }

        private void DefaultHull(params GridModule[] modules)
        {
            // Registers the given modules as the grid's default hull. The frame lets the new
            // component start before the test goes on.
            Add<GridDefaultModules>(Grid.gameObject, "m_container", Grid, "m_defaultModules", modules);
            RunFrames(1);
        }

        [Fact]
        public void AModuleBuiltOverTheDefaultHullReplacesItUntilRemoved()
        {
            var wall = ModulePrefab("Wall", 4, AxisFlags.Right);
            wall.IsDefaultModule = true;
            // Two default walls stand at x 8, one covering z 0 to 3 and the other z 4 to 7.
            var walls = new[] { Spawn(wall, 8, 0, 0), Spawn(wall, 8, 0, 4) };
            DefaultHull(walls);

            // The turret goes on the second wall's placement. It takes those cells and hides that
            // wall, while the first wall stays.
            var module = Spawn(ModulePrefab("Turret", 4, AxisFlags.Right), 8, 0, 4);
            Assert.Same(module, Grid.GetModule(new GridPlacement(8, 0, 4, 0)));
            Assert.Equal((true, false), (walls[0].gameObject.activeSelf, walls[1].gameObject.activeSelf));
            // Only active modules are listed: the first wall and the turret, not the hidden wall.
            Assert.Equal(new[] { walls[0], module }, Wagons.GetModules().ToArray());
            // Cell (11, 3, 7) is the far corner of the turret's cube, which spans 8 to 11, 0 to 3
            // and 4 to 7.
            Assert.False(Grid.IsAreaEmpty(new Vector3I(11, 3, 7), Vector3I.One));

            Object.Destroy(module.gameObject);
            RunFrames(1);
            // With the turret gone, the hidden wall is active again. Ignoring default modules, the
            // cells count as empty.
            Assert.True(walls[1].gameObject.activeSelf);
            Assert.True(Grid.IsAreaEmpty(new Vector3I(8, 0, 4), new Vector3I(4, 4, 4), ignoreDefaultModules: true));
        }

        [Fact]
        public void ATurretTurnsTowardsItsTargetAtItsYawSpeed()
        {
            var cog = New("cog");
            cog.transform.position = new Vector3(10, 0, 0);
            cog.AddComponent<BoxCollider>();
            cog.AddComponent<Team>().SetTeam(TeamId.Cog);
            // The target is on the Cog team, 10 units along x, with a collider and 10 hp.
            Add<Health>(cog, "m_maxHp", 10, "m_events", cog.AddComponent<GameObjectEvents>(), "m_target", cog.AddComponent<Target>());
            cog.SetActive(true);

            var go = New("Turret");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<Team>().SetTeam(TeamId.Player);
            var health = Add<Health>(go, "m_maxHp", 100, "m_events", go.AddComponent<GameObjectEvents>());
            var self = Add<TargetWithHealth>(go, "m_health", health);
            // Health and its target refer to each other, so m_target is set once TargetWithHealth
            // exists.
            Set(health, "m_target", self);
            var weapon = go.AddComponent<Weapon>();
            var trigger = Add<WeaponTriggerCooldown>(go, "m_weapon", weapon);
            trigger.enabled = false;
            Set(weapon, "m_trigger", trigger, "m_receiver", Add<WeaponReceiverRaycast>(go, "m_weapon", weapon)); // no reloader: no ammo used
            var yaw = New("Yaw", go);
            var pitch = New("Pitch", yaw);
            var provider = go.AddComponent<TurretTargetProvider>();
            provider.Target = cog.GetComponent<Target>();
            // The yaw pivot holds the pitch pivot, which holds the muzzle. The provider holds the
            // cog as a fixed target.
            var turret = Add<Turret>(go, "m_target", self, "m_weapon", weapon, "m_yawPivot", yaw.transform, "m_pitchPivot", pitch.transform,
                "m_aimOrigin", New("Muzzle", pitch).transform, "m_localPivot", QTransform.Identity, "m_targetProvider", provider);
            go.SetActive(true);
            NetworkServer.Spawn(go);

            RunFrames(15); // a quarter of a second at 60 degrees per second, the target a quarter turn away
            // 60 degrees a second for 0.25 s gives 15 degrees, allowed between 13 and 17. The
            // weapon does not charge while it is still turning.
            Assert.InRange(turret.Yaw, 13f, 17f);
            Assert.False(weapon.IsCharging);

            RunFrames(80); // aimed, the target in range
            // Once aimed, the weapon both charges and fires.
            Assert.True(weapon.IsCharging);
            Assert.True(weapon.IsFiring);
        }

        [Fact]
        public void AreasAreTakenByActiveModulesAndObstaclesOnly()
        {
            var cabin = Spawn(ModulePrefab("Cabin"), 0, 0, 0);
            // The cabin at the origin is marked as a default module after it is spawned.
            cabin.IsDefaultModule = true;
            var wall = Spawn(ModulePrefab("Wall", 4, AxisFlags.Right), 8, 0, 0);
            // The module on the Ghost layer at z 4 lies in the area but never counts as taken in
            // the checks below.
            Spawn(ModulePrefab("Ghost"), 0, 0, 4).gameObject.layer = Layers.Ghost;
            // From the origin, 12 by 4 by 8 cells cover the cabin, the wall at x 8 and the ghost
            // at z 4.
            var size = new Vector3I(12, 4, 8);

            // The active wall takes the area even when the default cabin is ignored.
            Assert.False(Grid.IsAreaEmpty(Vector3I.Zero, size, ignoreDefaultModules: true));
            wall.gameObject.SetActive(false);
            // With the wall off, only the default cabin still takes the area, and only when
            // defaults count.
            Assert.False(Grid.IsAreaEmpty(Vector3I.Zero, size));
            Assert.True(Grid.IsAreaEmpty(Vector3I.Zero, size, ignoreDefaultModules: true));

            // An obstacle owned by the train starting at (10, 0, 6) lies inside the area and takes
            // it.
            Grid.SetObstacle(Train, new BoundsI(new Vector3I(10, 0, 6), new Vector3I(12, 2, 8)));
            Assert.False(Grid.IsAreaEmpty(Vector3I.Zero, size, ignoreDefaultModules: true));
            // Clearing the obstacle by the same owner frees the area again.
            Grid.ClearObstacle(Train);
            Assert.True(Grid.IsAreaEmpty(Vector3I.Zero, size, ignoreDefaultModules: true));
        }

        [Fact]
        public void ExteriorModulesStandAtTheirSideAndInteriorOnesOnAFloor()
        {
            var size = new Vector3I(4, 4, 4);
            // A right-side exterior module is valid at x 8 but not at x 4 or at a height of 10.
            Assert.True(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(8, 0, 4, 0), size, AxisFlags.Right));
            Assert.False(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(4, 0, 4, 0), size, AxisFlags.Right));
            Assert.False(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(8, 10, 4, 0), size, AxisFlags.Right));
            // Turned around, the module faces left and reaches from its placement towards -x.
            Assert.True(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(4, 0, 4, 2), size, AxisFlags.Right));

            // Floor support exists at level 0 and at FixedFloorLevel, and not at level 3.
            Assert.True(Grid.HasFloorSupport(new Vector3I(0, 0, 0), size));
            Assert.True(Grid.HasFloorSupport(new Vector3I(0, GridContainer.FixedFloorLevel, 0), size));
            Assert.False(Grid.HasFloorSupport(new Vector3I(0, 3, 0), size));
        }

        [Fact]
        public void AGridIsLoadedBackWithTheVariantThatFitsEachPlacement()
        {
            var left = ModulePrefab("Left", 4, AxisFlags.Left);
            var right = ModulePrefab("Right", 4, AxisFlags.Right);
            // Both variants share one item that lists both prefabs, and VariantKey tells them
            // apart.
            right.Item = left.Item;
            left.VariantKey = "Left";
            right.VariantKey = "Right";
            left.Item.Prefabs = new ItemObject[] { left, right };
            var cabin = ModulePrefab("Cabin");
            Spawn(cabin, 0, 0, 4);
            // The right-side variant is placed at x 8.
            Spawn(right, 8, 0, 4);
            var data = new List<DataModuleGameObject>();
            Grid.Save(data);
            // The saved record of the right module is rewritten to ask for the left variant, and
            // loading must still pick the right one.
            data.Single(d => d.Module == left.Item).ModuleVariant = "Left"; // saved at the right side: the right variant fits
            data.Add(new DataModuleGameObject { Module = left.Item, Placement = new GridPlacement(4, 0, 0, 0) }); // fits no variant

            Grid.Load(data);
            // After the load and a frame, the grid holds only the loaded modules, not the two
            // spawned above.
            RunFrames(1);

            // Ordered by x, so the cabin at 0 comes before the module at 8.
            var loaded = Grid.Modules.ToArray().OrderBy(m => m.Position.x).ToArray();
            Assert.Equal(new[] { cabin.Item, left.Item }, loaded.Select(m => m.Item));
            Assert.Equal(new[] { new Vector3I(0, 0, 4), new Vector3I(8, 0, 4) }, loaded.Select(m => m.Position));
            Assert.Equal("Right", loaded[1].VariantKey);
            // The record at (4, 0, 0) is logged as "Cannot load module" and left out.
            Assert.Contains(Log, line => line.StartsWith("Cannot load module"));
        }

        // A module of the drillship's hull with its destroyed variant.
        private GridModule HullModule(bool isDefault = false)
        {
            // The wreck is an exterior module of its own, with a DestroyedModule and no health.
            var wreck = ModulePrefab("Wreck", 4, AxisFlags.Right, add: m => Add<DestroyedModule>(m.gameObject)).GetComponent<DestroyedModule>();
            // The wall has 100 hp, and its GridModuleDeath is given the wreck as its destroyed
            // variant.
            var prefab = ModulePrefab("Wall", 4, AxisFlags.Right, 100, m => Add<GridModuleDeath>(m.gameObject, "m_module", m,
                "m_events", m.GetComponent<GameObjectEvents>(), "m_destroyedVariant", wreck));
            prefab.IsDefaultModule = isDefault;
            // It is placed at (8, 0, 4), where the wreck is later checked.
            return Spawn(prefab, 8, 0, 4);
        }

        [Fact]
        public void ADestroyedModuleIsReplacedByItsWreckAndLosingTheWholeHullDestroysTheDrillship()
        {
            var module = HullModule();
            var destroyed = new List<ModuleDestroyedEvent>();
            var deaths = new List<DeathEvent>();
            Root.Subscribe<ModuleDestroyedEvent>((ModuleDestroyedEvent e) => destroyed.Add(e));
            Root.Subscribe<DeathEvent>((DeathEvent e) => deaths.Add(e));
            var gridHealth = Grid.GetComponent<GridHealth>();
            // With this single hull module, the grid counts 1 hull of 1.
            Assert.Equal((1, 1), (gridHealth.Hull, gridHealth.MaxHull));

            // 60 damage leaves 40 of 100 hp. The second 60 raises one ModuleDestroyedEvent at
            // once, before any frame.
            Damage(module, 60);
            Assert.Empty(destroyed);
            Damage(module, 60);
            Assert.Same(module, Assert.Single(destroyed).Module);
            // Two frames let the module go and its wreck take its place.
            RunFrames(2);

            // Unity's == reports the destroyed object as null, while the same reference is still
            // read below for its item.
            Assert.True(module == null);
            var wreck = Assert.Single(Grid.Modules.ToArray());
            Assert.Equal(new Vector3I(8, 0, 4), wreck.Position);
            Assert.Same(module.Item, wreck.GetComponent<DestroyedModule>().Original.Item);
            // The wreck does not count as hull, so it is 0 of 1, and the drillship raises one
            // DeathEvent.
            Assert.Equal((0, 1), (gridHealth.Hull, gridHealth.MaxHull));
            Assert.Single(deaths);
        }

        [Fact]
        public void ADestroyedDefaultModuleComesBackRepairedWhenItsWreckIsRemoved()
        {
            var module = HullModule(isDefault: true);
            DefaultHull(module);
            // 100 damage takes all 100 hp.
            Damage(module, 100);
            RunFrames(2);
            // The destroyed default module is deactivated rather than destroyed, so the same
            // object can come back.
            Assert.False(module.gameObject.activeSelf);
            var wreck = Assert.Single(Grid.Modules.ToArray());

            Object.Destroy(wreck.gameObject);
            RunFrames(1);

            // Removing the wreck brings back the same object at full health, a Level of 1.
            Assert.Same(module, Assert.Single(Grid.Modules.ToArray()));
            Assert.Equal(1f, module.GetComponent<Health>().Level);
        }

        [Fact]
        public void TheHullUpgradesArmorShieldsExteriorModulesOnly()
        {
            // An armor bonus of 0.75 replaces the default hull.
            Upgrades.Hull = Asset<TrainHullItemDefinition>("ArmorBonus", 0.75f);
            var exterior = HullModule();
            var interior = Spawn(ModulePrefab("Cabin", 4, AxisFlags.Undefined, 100), 0, 0, 0);

            Damage(exterior, 40);
            Damage(interior, 40);

            // 40 × (1 − 0.75) = 10 damage on the exterior wall, so 100 − 10 = 90.
            Assert.Equal(90f, exterior.GetComponent<Health>().CurrentHP, 3);
            // The interior cabin takes the full 40, so 60 is left.
            Assert.Equal(60f, interior.GetComponent<Health>().CurrentHP, 3);
        }
    }
}
