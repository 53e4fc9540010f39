using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Dorvoria.Tests.Items
{
    // A drillship's factory station making the recipes of its hub's queue out of the cargo; a worktable; the known-items scanner.
    [Collection("Engine")]
    public class ProductionTests : ItemsTest
    {
        private readonly ItemDefinition m_ore, m_plate;
        private readonly RecipeCategory m_category, m_moduleCategory;
        private readonly FactoryType m_factoryType;
        private readonly Recipe m_recipe;

        public ProductionTests()
        {
            // Every test in this class runs on a host.
            Host();
            m_ore = Item("Ore", 10);
            m_plate = Item("Plate", 10);
            m_category = Asset<RecipeCategory>();
            m_moduleCategory = Asset<RecipeCategory>();
            m_factoryType = Asset<FactoryType>();
            // 2 ore make 1 plate in 0.1 s.
            m_recipe = Recipe(m_category);
        }

        private Recipe Recipe(RecipeCategory category, params ItemDefinition[] requiredUpgrades) => Asset<Recipe>("m_output", new InventoryItem(m_plate, 1),
            "m_inputs", new[] { new InventoryItem(m_ore, 2) }, "m_productionTime", 0.1f, "m_categories", new[] { category }, "m_requiredUpgrades", requiredUpgrades);

        // The drillship: upgrades with a core making the category, production, cargo with one container; the factory with its hub.
        private (Inventory cargo, FactoryStation station, FactoryHub hub) Drillship(int cargoCapacity, FactoryHubMode mode, params RecipeAmount[] queue)
        {
            // The core produces m_category only, not m_moduleCategory, and gives the factory type
            // one production point.
            var core = Asset<TrainCoreItemDefinition>("ProductionCapabilities", new[] { m_category },
                "Points", new[] { new TrainCoreItemDefinition.PointInfo { FactoryType = m_factoryType, ProductionPoints = 1 } });
            var ship = New("Drillship");
            var upgrades = Add<TrainUpgrades>(ship, "m_core", core, "m_events", ship.AddComponent<GameObjectEvents>());
            Add<TrainProduction>(ship, "m_upgrades", upgrades);
            ship.AddComponent<OnlineCargo>();
            var cargo = NewInventory(cargoCapacity, ship);
            Add<OnlineCargoConnector>(cargo.gameObject, "m_inventory", cargo, "m_activeUsers", cargo.gameObject.AddComponent<ActiveUsers>());
            var factory = New("Factory", ship);
            var events = factory.AddComponent<GameObjectEvents>();
            // The station takes both categories, so a recipe of m_moduleCategory fits the station
            // but not the core.
            var station = Add<FactoryStation>(factory, "m_factoryType", m_factoryType, "m_categories", new[] { m_category, m_moduleCategory });
            var hub = Add<FactoryHub>(factory, "m_factory", station, "m_factoryEvents", events, "m_mode", mode, "m_slotCount", 3, "m_recipes", queue);
            ship.SetActive(true);
            return (cargo, station, hub);
        }

        [Fact]
        public void AFactoryMakesItsQueueOutOfTheCargo()
        {
            // Two plates use 4 of the 5 ore.
            var (cargo, station, hub) = Drillship(4, FactoryHubMode.Queue, new RecipeAmount { Recipe = m_recipe, Amount = 2 });
            cargo.Add(m_ore, NoStats, 5);

            // 60 frames is 1 s. With 4 slots, the output never lacks room.
            for (int i = 0; i < 60; i++)
            {
                RunFrames(1);
                Assert.NotEqual(ProducerState.OutputFull, station.State);
            }
            Assert.Equal(1, cargo.GetAmount(m_ore));
            Assert.Equal(2, cargo.GetAmount(m_plate));
            Assert.True(hub.IsEmpty);
            Assert.Null(station.ActiveRecipe);
        }

        [Fact]
        public void AStationOnTheHostMakesItsRecipeInItsProductionTime()
        {
            // 0.5 s is 30 frames, and the 36 frames leave some margin.
            var recipe = Set(Recipe(m_category), "m_productionTime", 0.5f);
            var (cargo, _, _) = Drillship(4, FactoryHubMode.Queue, new RecipeAmount { Recipe = recipe, Amount = 1 });
            cargo.Add(m_ore, NoStats, 2);

            RunFrames(36);
            Assert.Equal(1, cargo.GetAmount(m_plate));
        }

        [Theory]
        [InlineData(ProducerState.InputMissing)]
        [InlineData(ProducerState.TechnologyMissing)]
        [InlineData(ProducerState.ProductionUnitMissing)]
        public void AStationMakesNothingWhileItLacks(ProducerState lack)
        {
            // Drill is never installed as an upgrade, the core lacks m_moduleCategory, and 1 ore
            // is short of the 2 needed.
            var recipe = lack == ProducerState.TechnologyMissing ? Recipe(m_category, Item("Drill", 1)) : lack == ProducerState.ProductionUnitMissing ? Recipe(m_moduleCategory) : m_recipe;
            var (cargo, station, _) = Drillship(4, FactoryHubMode.Queue, new RecipeAmount { Recipe = recipe, Amount = 1 });
            cargo.Add(m_ore, NoStats, lack == ProducerState.InputMissing ? 1 : 2);

            RunFrames(30);
            Assert.Equal(lack, station.State);
            Assert.Equal(0, cargo.GetAmount(m_plate));
        }

        [Fact]
        public void AFinishedOutputThatDoesNotFitWaitsForRoomInTheCargo()
        {
            var (cargo, station, _) = Drillship(1, FactoryHubMode.Queue, new RecipeAmount { Recipe = m_recipe, Amount = 1 });
            cargo.Add(m_ore, NoStats, 4);

            RunFrames(30);
            Assert.Equal(ProducerState.OutputFull, station.State);
            // The 2 ore are taken at the start, and the plate then has no slot because the other 2
            // ore fill the only one.
            Assert.Equal(2, cargo.GetAmount(m_ore));
            cargo.Remove(m_ore, 2);
            // Once the slot is empty, the waiting plate goes in on the next frame.
            RunFrames(1);
            Assert.Equal(1, cargo.GetAmount(m_plate));
            Assert.Equal(ProducerState.Default, station.State);
        }

        [Fact]
        public void AFullLoopedQueueKeepsTheUnitItProduced()
        {
            var (other, last) = (Recipe(m_category), Recipe(m_category));
            var (cargo, _, hub) = Drillship(4, FactoryHubMode.LoopedQueue, new RecipeAmount { Recipe = m_recipe, Amount = 2 },
                new RecipeAmount { Recipe = other, Amount = 1 }, new RecipeAmount { Recipe = last, Amount = 1 });
            // There is ore for one plate only.
            cargo.Add(m_ore, NoStats, 2);

            RunFrames(30);
            Assert.Equal(1, cargo.GetAmount(m_plate));
            // In looped mode the first entry still asks for 2 after making one.
            Assert.Equal(2, hub[0].Amount);
        }

        [Fact]
        public void AThresholdHubKeepsTheCargoStockedUpToItsAmount()
        {
            var (cargo, _, _) = Drillship(4, FactoryHubMode.Threshold, new RecipeAmount { Recipe = m_recipe, Amount = 2 });
            cargo.Add(m_ore, NoStats, 10);
            cargo.Add(m_plate, NoStats, 1);

            RunFrames(60);
            // One plate tops up the 1 already there, using 2 ore: 10 − 2 = 8.
            Assert.Equal(2, cargo.GetAmount(m_plate));
            Assert.Equal(8, cargo.GetAmount(m_ore));
            cargo.Remove(m_plate, 2);
            RunFrames(60);
            // Taking the 2 plates away makes 2 more for 4 ore, and then it stops even though ore
            // is left.
            Assert.Equal(2, cargo.GetAmount(m_plate));
            Assert.Equal(4, cargo.GetAmount(m_ore));
        }

        [Fact]
        public void AWorktableMakesItsRecipeFromItsUsersItemsAndKeepsTheOutputsUntilTaken()
        {
            var player = New("Player");
            var inventory = Add<Inventory>(player, "m_capacity", 2);
            var user = player.AddComponent<User>();
            player.SetActive(true);
            var ship = New("Drillship");
            Add<TrainUpgrades>(ship, "m_events", ship.AddComponent<GameObjectEvents>());
            var table = New("Worktable", ship);
            var users = table.AddComponent<ActiveUsers>();
            var worktable = Add<Worktable>(table, "m_activeUsers", users, "m_categories", new[] { m_category });
            ship.SetActive(true);
            inventory.Add(m_ore, NoStats, 5);
            Assert.True(user.Use(users));

            worktable.ActiveRecipe = m_recipe;
            worktable.QueueSize = 2;
            RunFrames(30);
            // Two plates take 4 of the user's 5 ore.
            Assert.Equal(1, inventory.GetAmount(m_ore));
            // The outputs stay in the worktable until TakeItems.
            Assert.Equal(2, worktable.StoredItemCount);
            Assert.Equal(0, worktable.QueueSize);
            worktable.TakeItems(player);
            Assert.Equal(2, inventory.GetAmount(m_plate));
            Assert.Equal(0, worktable.StoredItemCount);
        }

        [Fact]
        public void AWorktableHandsOutTheOutputsOfEachRecipeItsUserQueued()
        {
            var coal = Item("Coal", 10);
            var gear = Item("Gear", 10);
            var gears = Asset<Recipe>("m_output", new InventoryItem(gear, 1), "m_inputs", new[] { new InventoryItem(coal, 3) }, "m_productionTime", 0.1f, "m_categories", new[] { m_category });
            AddToGameData(m_recipe, gears);
            var player = New("Player");
            player.AddComponent<NetworkIdentity>();
            var inventory = Add<Inventory>(player, "m_capacity", 4);
            var user = player.AddComponent<User>();
            player.SetActive(true);
            NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0);
            var ship = New("Drillship");
            Add<TrainUpgrades>(ship, "m_events", ship.AddComponent<GameObjectEvents>());
            var table = New("Worktable", ship);
            table.AddComponent<NetworkIdentity>();
            var users = table.AddComponent<ActiveUsers>();
            var worktable = Add<Worktable>(table, "m_activeUsers", users, "m_categories", new[] { m_category });
            var sync = Add<ProducerSync>(table, "m_producer", worktable, "m_activeUsers", users);
            ship.SetActive(true);
            NetworkServer.Spawn(table);
            // This is ore for two plates and coal for one gear.
            inventory.Add(m_ore, NoStats, 4);
            inventory.Add(coal, NoStats, 3);
            Assert.True(user.Use(users));

            sync.AddRecipeAmount(m_recipe, 2);
            RunFrames(30);
            sync.AddRecipeAmount(gears, 1);
            RunFrames(30);
            // One TakeItems hands out the outputs of both recipes.
            sync.TakeItems(player);
            Assert.Equal((2, 1), (inventory.GetAmount(m_plate), inventory.GetAmount(gear)));
        }

        [Fact]
        public void TheScannerMakesTheItemsOfPlayerInventoriesKnown()
        {
            var tool = Item("Tool", 1);
            var memory = Add<ItemMemory>(New("Memory"));
            memory.gameObject.SetActive(true);
            KnownItemsInventory Chest(TeamId team, ItemDefinition item)
            {
                var inventory = NewInventory(1);
                inventory.Add(item, NoStats, 1);
                Add<Team>(inventory.gameObject, "m_teamId", team);
                var target = inventory.gameObject.AddComponent<Target>();
                var source = Add<KnownItemsInventory>(inventory.gameObject, "m_target", target, "m_inventory", inventory);
                inventory.gameObject.SetActive(true);
                return source;
            }
            Chest(TeamId.FirstPlayer, m_ore);
            var npc = Chest(TeamId.FirstNpc, tool);

            // Only the player team's inventory is known, so the NPC's tool stays unknown.
            RunFrames(1);
            Assert.Contains(m_ore, memory.KnownItems);
            Assert.DoesNotContain(tool, memory.KnownItems);
            npc.GetComponent<Team>().SetTeam(TeamId.FirstPlayer);
            // After the team change, the next frame makes the tool known.
            RunFrames(1);
            Assert.Contains(tool, memory.KnownItems);
        }
    }
}
