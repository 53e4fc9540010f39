using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Drillship
{
    // Modules in the drillship's grids: building and removing them, the placement rules, saving the grid, damage and destruction.
    [Collection("Engine")]
    public class ModuleTests : DrillshipTest
    {
        public ModuleTests()
        {
            Build();
            Activate();
        }

        [Fact]
        public void ABuiltModuleOccupiesItsPlaceInTheGridUntilRemoved()
        {
            var changes = new List<(GridModule, ModuleChangeKind)>();
            Grid.ModuleChanged += (m, kind) => changes.Add((m, kind));
            var module = Spawn(ModulePrefab("Cabin"), 4, 0, 2);

            Assert.Same(module, Grid.GetModule(new GridPlacement(4, 0, 2, 0)));
            Assert.Equal(new[] { module }, Wagons.GetModules().ToArray());
            Assert.False(Grid.IsAreaEmpty(new Vector3I(7, 3, 5), Vector3I.One));
            Assert.True(Grid.IsAreaEmpty(new Vector3I(8, 0, 2), new Vector3I(4, 4, 4)));

            Object.Destroy(module.gameObject);
            RunFrames(1);
            Assert.True(Grid.IsAreaEmpty(new Vector3I(4, 0, 2), new Vector3I(4, 4, 4)));
            Assert.Equal(new[] { (module, ModuleChangeKind.Added), (module, ModuleChangeKind.Removed) }, changes);
        }

        [Fact]
        public void AreasAreTakenByActiveModulesAndObstaclesOnly()
        {
            var cabin = Spawn(ModulePrefab("Cabin"), 0, 0, 0);
            cabin.IsDefaultModule = true;
            var wall = Spawn(ModulePrefab("Wall", 4, AxisFlags.Right), 8, 0, 0);
            Spawn(ModulePrefab("Ghost"), 0, 0, 4).gameObject.layer = Layers.Ghost;
            var all = (Vector3I.Zero, new Vector3I(12, 4, 8));

            Assert.False(Grid.IsAreaEmpty(all.Item1, all.Item2, ignoreDefaultModules: true));
            wall.gameObject.SetActive(false);
            Assert.False(Grid.IsAreaEmpty(all.Item1, all.Item2));
            Assert.True(Grid.IsAreaEmpty(all.Item1, all.Item2, ignoreDefaultModules: true));

            Grid.SetObstacle(Train, new BoundsI(new Vector3I(10, 0, 6), new Vector3I(12, 2, 8)));
            Assert.False(Grid.IsAreaEmpty(all.Item1, all.Item2, ignoreDefaultModules: true));
            Grid.ClearObstacle(Train);
            Assert.True(Grid.IsAreaEmpty(all.Item1, all.Item2, ignoreDefaultModules: true));
        }

        [Fact]
        public void ExteriorModulesStandAtTheirSideAndInteriorOnesOnAFloor()
        {
            var size = new Vector3I(4, 4, 4);
            Assert.True(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(8, 0, 4, 0), size, AxisFlags.Right));
            Assert.False(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(4, 0, 4, 0), size, AxisFlags.Right));
            Assert.False(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(8, 10, 4, 0), size, AxisFlags.Right));
            // Turned around, the module faces left and reaches from its placement towards -x.
            Assert.True(GridModule.IsValidPlacement(Grid.Size, new GridPlacement(4, 0, 4, 2), size, AxisFlags.Right));

            Assert.True(Grid.HasFloorSupport(new Vector3I(0, 0, 0), size));
            Assert.True(Grid.HasFloorSupport(new Vector3I(0, GridContainer.FixedFloorLevel, 0), size));
            Assert.False(Grid.HasFloorSupport(new Vector3I(0, 3, 0), size));
        }

        [Fact]
        public void AGridIsLoadedBackWithTheVariantThatFitsEachPlacement()
        {
            var left = ModulePrefab("Left", 4, AxisFlags.Left);
            var right = ModulePrefab("Right", 4, AxisFlags.Right);
            right.Item = left.Item;
            left.VariantKey = "Left";
            right.VariantKey = "Right";
            left.Item.Prefabs = new ItemObject[] { left, right };
            var cabin = ModulePrefab("Cabin");
            Spawn(cabin, 0, 0, 4);
            Spawn(right, 8, 0, 4);
            var data = new List<DataModuleGameObject>();
            Grid.Save(data);
            data.Single(d => d.Module == left.Item).ModuleVariant = "Left"; // saved at the right side: the right variant fits
            data.Add(new DataModuleGameObject { Module = left.Item, Placement = new GridPlacement(4, 0, 0, 0) }); // fits no variant

            Grid.Load(data);
            RunFrames(1);

            var loaded = Grid.Modules.ToArray().OrderBy(m => m.Position.x).ToArray();
            Assert.Equal(new[] { cabin.Item, left.Item }, loaded.Select(m => m.Item));
            Assert.Equal(new[] { new Vector3I(0, 0, 4), new Vector3I(8, 0, 4) }, loaded.Select(m => m.Position));
            Assert.Equal("Right", loaded[1].VariantKey);
            Assert.Contains(Log, line => line.StartsWith("Cannot load module"));
        }

        // A module of the drillship's hull with its destroyed variant.
        private GridModule HullModule(bool isDefault = false)
        {
            var wreck = ModulePrefab("Wreck", 4, AxisFlags.Right, add: m => Add<DestroyedModule>(m.gameObject)).GetComponent<DestroyedModule>();
            var prefab = ModulePrefab("Wall", 4, AxisFlags.Right, 100, m => Add<GridModuleDeath>(m.gameObject, "m_module", m,
                "m_events", m.GetComponent<GameObjectEvents>(), "m_destroyedVariant", wreck));
            prefab.IsDefaultModule = isDefault;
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
            Assert.Equal((1, 1), (gridHealth.Hull, gridHealth.MaxHull));

            Damage(module, 60);
            Assert.Empty(destroyed);
            Damage(module, 60);
            Assert.Same(module, Assert.Single(destroyed).Module);
            RunFrames(2);

            Assert.True(module == null);
            var wreck = Assert.Single(Grid.Modules.ToArray());
            Assert.Equal(new Vector3I(8, 0, 4), wreck.Position);
            Assert.Same(module.Item, wreck.GetComponent<DestroyedModule>().Original.Item);
            Assert.Equal((0, 1), (gridHealth.Hull, gridHealth.MaxHull));
            Assert.Single(deaths);
        }

        [Fact]
        public void ADestroyedDefaultModuleStaysInTheGridInactive()
        {
            var module = HullModule(isDefault: true);
            Damage(module, 100);
            RunFrames(2);

            Assert.False(module.gameObject.activeSelf);
            Assert.True(module.GetComponent<DestroyedModule>() == null);
            Assert.NotNull(Assert.Single(Grid.Modules.ToArray()).GetComponent<DestroyedModule>());
        }

        [Fact]
        public void TheHullUpgradesArmorShieldsExteriorModulesOnly()
        {
            Upgrades.Hull = Asset<TrainHullItemDefinition>("ArmorBonus", 0.75f);
            var exterior = HullModule();
            var interior = Spawn(ModulePrefab("Cabin", 4, AxisFlags.Undefined, 100), 0, 0, 0);

            Damage(exterior, 40);
            Damage(interior, 40);

            Assert.Equal(90f, exterior.GetComponent<Health>().CurrentHP, 3);
            Assert.Equal(60f, interior.GetComponent<Health>().CurrentHP, 3);
        }
    }
}
