/*
 * Tests of the inventory system, built on a shared base class. ItemsTest creates item, category
 * and recipe assets, registers definitions in the runtime asset database, builds Inventory
 * components and can start a network host. It records each asset it creates and each definition it
 * registers, so Dispose can stop the host, disable those definitions and then destroy the assets.
 * The InventoryTests cases use these helpers to check stacking, stats, transfers, batches, slot
 * moves, networked transfer commands, saving and loading, and two inventory panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rock.InventorySystem;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Items
{
    // Items and recipes made as assets, inventories as components; the host for what only the server runs.
    public abstract class ItemsTest : SceneTest
    {
        /// <summary>
        /// Every asset made through Asset, so Dispose can destroy them after the test.
        /// </summary>
        private readonly List<Object> m_assets = new List<Object>();
        /// <summary>
        /// Definitions registered by AddToGameData, which Dispose disables again in the asset
        /// database.
        /// </summary>
        private readonly List<Definition> m_gameData = new List<Definition>();
        /// <summary>
        /// Static so the asset ids keep rising across every test in the process and two
        /// registrations never share a GUID.
        /// </summary>
        private static uint m_lastAssetId;
        private NetworkManager m_host;
        /// <summary>
        /// Created on the first Item call and then shared, so all items of one test share a single
        /// category.
        /// </summary>
        private ItemCategory m_category;
        /// <summary>
        /// The empty stat set: items added with it stack only with other stat-less items of the
        /// same definition.
        /// </summary>
        protected static readonly PropertySetReader NoStats = PropertySetReader.EmptySet;

        /// <summary>
        /// The fields come as name and value pairs that Set writes into the new instance, for
        /// example "m_maxStack", 10.
        /// </summary>
        protected T Asset<T>(params object[] fields) where T : ScriptableObject
        {
            var asset = Set(ScriptableObject.CreateInstance<T>(), fields);
            m_assets.Add(asset);
            return asset;
        }

        protected ItemDefinition Item(string name, int maxStack)
        {
            // The ??= creates the shared category only once per test instance.
            var item = Asset<ItemDefinition>("m_maxStack", maxStack, "m_category", m_category ??= Asset<ItemCategory>());
            item.name = name;
            return item;
        }

        // Adds the definitions to the game data after the start, as the data bundles and mods add them (left out again after the test).
        protected void AddToGameData(params Definition[] definitions)
        {
            // Each definition gets a fresh asset id before it is added, so the database can look
            // it up by id, as the network test does.
            foreach (var definition in definitions)
                RuntimeAssetDatabase.Add(Set(definition, "m_assetId", new GUID(22, 0, 0, ++m_lastAssetId)));
            // Recorded after registration, so Dispose can switch every one of them off again.
            m_gameData.AddRange(definitions);
        }

        /// <summary>
        /// Capacity is the number of slots; an optional parent puts the inventory under another
        /// object.
        /// </summary>
        protected Inventory NewInventory(int capacity, GameObject parent = null) => Add<Inventory>(New("Inventory", parent), "m_capacity", capacity);

        /// <summary>
        /// Starts a server with a local client; autoCreatePlayer is off so the test spawns its own
        /// player object.
        /// </summary>
        protected void Host()
        {
            m_host = New("Network").AddComponent<NetworkManager>();
            m_host.autoCreatePlayer = false;
            m_host.StartHost();
        }

        /// <summary>
        /// The host is stopped first and the definitions disabled before the scene teardown; the
        /// assets are destroyed last, once nothing in the scene uses them.
        /// </summary>
        public override void Dispose()
        {
            m_host?.StopHost();
            foreach (var definition in m_gameData) RuntimeAssetDatabase.EnableInBuild(definition.AssetId, false);
            base.Dispose();
            foreach (var asset in m_assets) Object.DestroyImmediate(asset);
        }
    }

    // Adding, removing, stacking and moving items in the game's inventories, with their capacity and slot rules.
    [Collection("Engine")]
    public class InventoryTests : ItemsTest
    {
        /// <summary>
        /// With a stack limit of 10 and 2 slots, at most 20 ore fit, so 5 of the 25 are refused.
        /// </summary>
        [Fact]
        public void ItemsStackUpToTheirLimitWithinTheCapacity()
        {
            var ore = Item("Ore", 10);
            var chest = NewInventory(2);

            Assert.Equal(20, chest.Add(ore, NoStats, 25));
            Assert.Equal(2, chest.UsedSlotCount);
            Assert.False(chest.CanAdd(ore, 1, NoStats));
            // Removing 15 empties the first stack and leaves 5 in one slot.
            Assert.Equal(15, chest.Remove(ore, 15));
            Assert.Equal(5, chest.GetAmount(ore));
            Assert.Equal(1, chest.UsedSlotCount);
            // The space is 5 more in the partial stack plus 10 in the freed slot.
            Assert.Equal(15, chest.GetSpace(ore, NoStats));
        }

        [Fact]
        public void ItemsWithOtherStatsOrNoStackingTakeSlotsOfTheirOwn()
        {
            var ore = Item("Ore", 10);
            var tool = Item("Tool", 1);
            var purity = Asset<ItemStat>();
            var pure = new PropertySet(purity, 3);
            var chest = NewInventory(4);

            // The pure ore goes in first and so takes slot 0, which GetStat reads below.
            chest.Add(ore, pure, 3);
            chest.Add(ore, NoStats, 3);
            Assert.Equal(2, chest.UsedSlotCount);
            Assert.Equal(3, chest.GetAmount(ore, pure));
            // Without a stat set, GetAmount adds up every slot of the item, whatever its stats: 3
            // + 3.
            Assert.Equal(6, chest.GetAmount(ore));
            Assert.Equal(3, chest.GetStat(0, purity).Int);

            // Tool stacks to 1 and only 2 of the 4 slots are left, so 2 of the 5 fit.
            Assert.Equal(2, chest.Add(tool, NoStats, 5));
            Assert.Equal(4, chest.UsedSlotCount);
            // Stats must match exactly to remove anything, so purity 4 removes none of the purity
            // 3 ore.
            Assert.Equal(0, chest.Remove(ore, new PropertySet(purity, 4), 3));
        }

        [Fact]
        public void ATransferMovesWhatFitsAndIsRefusedWhenNothingFits()
        {
            // The player holds 15 ore as stacks of 10 and 5; the box has room for a single stack
            // of 10.
            var ore = Item("Ore", 10);
            var player = NewInventory(2);
            var box = NewInventory(1);
            player.Add(ore, NoStats, 15);

            // Only 10 of the 15 fit in the box, and exactly that much leaves the player.
            Assert.Equal(10, InventoryBase.Transfer(player, box, ore, NoStats, 15));
            Assert.Equal(5, player.GetAmount(ore));
            Assert.Equal(10, box.GetAmount(ore));

            // The box is full, so both the transfer and MoveAllItems move nothing and the player
            // keeps 5.
            Assert.Equal(0, InventoryBase.Transfer(player, box, ore, NoStats, 5));
            Assert.Equal(5, player.GetAmount(ore));
            Assert.False(player.MoveAllItems(box));
            Assert.Equal(5, player.GetAmount(ore));
        }

        [Fact]
        public void ABatchIsAddedOrRemovedWholeOrNotAtAll()
        {
            // The recipe lists ore twice; UniqueInputs merges these into 8 ore and 2 coal.
            var ore = Item("Ore", 10);
            var coal = Item("Coal", 10);
            var recipe = Asset<Recipe>("m_inputs", new[] { new InventoryItem(ore, 4), new InventoryItem(coal, 2), new InventoryItem(ore, 4) });
            var chest = NewInventory(2);
            chest.Add(coal, NoStats, 1);

            // Only 1 coal and no ore are present, so nothing is removed, not even the coal.
            Assert.False(chest.RemoveBatch(recipe.UniqueInputs));
            Assert.Equal(1, chest.GetAmount(coal));
            // 8 ore fills one slot, and 2 coal join the 1 already there: the two slots now hold 8
            // ore and 3 coal.
            Assert.True(chest.AddBatch(recipe.UniqueInputs));
            Assert.Equal(8, chest.GetAmount(ore));
            // A second batch would need a second ore stack but no slot is free, so none of it is
            // added, coal included.
            Assert.False(chest.AddBatch(recipe.UniqueInputs));
            Assert.Equal(8, chest.GetAmount(ore));
            Assert.Equal(3, chest.GetAmount(coal));
            // The whole batch is there now, so it all comes out, leaving 1 coal.
            Assert.True(chest.RemoveBatch(recipe.UniqueInputs));
            Assert.Equal(0, chest.GetAmount(ore));
        }

        [Fact]
        public void MovingASlotOntoAnotherMergesTheSameItemAndSwapsOthers()
        {
            var ore = Item("Ore", 10);
            var coal = Item("Coal", 10);
            var chest = NewInventory(4);
            chest.SetSlot(0, new InventoryItem(ore, 8));
            chest.SetSlot(1, new InventoryItem(ore, 6));
            chest.SetSlot(2, new InventoryItem(coal, 1));

            // Same item: slot 0 fills from 8 to its limit of 10, so only 2 of the 6 move and 4
            // stay in slot 1.
            chest.MoveTo(1, 0, 6);
            Assert.Equal(10, chest.GetSlot(0).Amount);
            Assert.Equal(4, chest.GetSlot(1).Amount);
            // Different items: coal and the 10 ore trade slots.
            chest.MoveTo(2, 0, 1);
            Assert.Equal(coal, chest.GetSlot(0).Item);
            Assert.Equal(ore, chest.GetSlot(2).Item);
            // Moving onto an empty slot leaves slot 0 empty.
            chest.MoveTo(0, 3, 1);
            Assert.Equal(coal, chest.GetSlot(3).Item);
            Assert.False(chest.TryGetSlot(0, out _));

            // Slot 2 drops from 10 to 3, so 7 ore remain across slots 1 and 2.
            chest.Remove(2, 7);
            // Restack merges these into one stack of 7, leaving coal in slot 0 and ore in slot 1.
            chest.Restack();
            Assert.Equal(2, chest.UsedSlotCount);
            Assert.Equal((coal, 1), (chest.GetSlot(0).Item, chest.GetSlot(0).Amount));
            Assert.Equal((ore, 7), (chest.GetSlot(1).Item, chest.GetSlot(1).Amount));
        }

        [Fact]
        public void ATransferCommandCarriesItemsAddedToTheGameDataAfterTheStart()
        {
            Host();
            // Reads the network resources instance before any items are added to the game data.
            GC.KeepAlive(RuntimeAssetCache<NetworkResources>.Instance);
            var ore = Item("Ore", 10);
            var drill = Item("Drill", 1);
            var coal = Item("Coal", 10);
            AddToGameData(ore, drill, coal);
            var player = New("Player");
            player.AddComponent<NetworkIdentity>();
            var backpack = Add<Inventory>(player, "m_capacity", 6);
            player.SetActive(true);
            NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0);
            var box = NewInventory(2);
            box.gameObject.AddComponent<NetworkIdentity>();
            box.gameObject.SetActive(true);
            NetworkServer.Spawn(box.gameObject);
            // 25 ore fill slots 0 to 2 as 10, 10 and 5; the two drills take slots 3 and 4, leaving
            // slot 5 empty.
            backpack.Add(ore, NoStats, 25);
            backpack.Add(drill, NoStats, 2);

            // A move within one inventory: 4 of the 10 ore in slot 0 go to the empty slot 5.
            InventoryControl.Transfer(backpack, 0, backpack, 5, new InventoryItem(ore, 4));
            Assert.Equal((ore, 4), (backpack.GetSlot(5).Item, backpack.GetSlot(5).Amount));
            // Slot 2 held the last 5 ore, so all of them reach the box and 25 - 5 = 20 stay in the
            // backpack.
            InventoryControl.Transfer(backpack, 2, box, 0, new InventoryItem(ore, 5));
            Assert.Equal(5, box.GetAmount(ore));
            Assert.Equal(20, backpack.GetAmount(ore));

            // A shown item moved onto another display of the same panel swaps the two
            var shelf = New("Shelf");
            shelf.AddComponent<NetworkIdentity>();
            var panel = Add<ItemDisplayPanel>(shelf, "m_items", new[] { ore, coal });
            var displays = Add<ItemDisplayPanelInventory>(shelf, "m_panel", panel);
            shelf.SetActive(true);
            NetworkServer.Spawn(shelf);
            // Both displays are of the same panel, so the move swaps ore and coal in the panel's
            // item list.
            InventoryControl.Transfer(displays, 0, displays, 1, new InventoryItem(ore, 1));
            Assert.Equal(new[] { coal, ore }, panel.Items.ToArray());
        }

        [Fact]
        public void ALoadedInventoryKeepsOnlyTheSlotsOfItsCapacity()
        {
            var ore = Item("Ore", 10);
            var saved = NewInventory(3);
            // 25 ore are saved as stacks of 10, 10 and 5 in three slots.
            saved.Add(ore, NoStats, 25);
            var data = new DataInventory();
            ((IPersistentBehaviour<DataInventory>)saved).Save(data);

            // With two slots the third stack of 5 is dropped, so 20 ore remain after loading.
            var loaded = NewInventory(2);
            ((IPersistentBehaviour<DataInventory>)loaded).Load(data);
            ((IPersistentBehaviourPostLoad)loaded).PostLoad();
            Assert.Equal(20, loaded.GetAmount(ore));
        }

        // The template of an inventory list's slots (what a slot shows is not looked at here).
        private sealed class SlotElement : ItemElement<InventorySlotUiData>
        {
            /// <summary>
            /// Left empty so the list can make slots without anything to show in them.
            /// </summary>
            public override void SetData(in InventorySlotUiData data) { }
        }

        [Fact]
        public void TheAllItemsTabWithItsNoFilterButtonOnListsTheItemsOfEveryRecipe()
        {
            var ore = Item("Ore", 10);
            var plate = Item("Plate", 10);
            AddToGameData(ore, plate, Asset<Recipe>("m_output", new InventoryItem(plate, 1), "m_inputs", new[] { new InventoryItem(ore, 2) }));
            var tab = New("All items");
            // An empty button list: the no-filter button is the only one, and with it nothing is
            // filtered.
            var filter = Add<InventoryCategoryFilter>(New("Filter", tab), "m_filterButtons", new ItemCollection<ItemCategory>());
            Set(filter, "m_noFilter", Add<InventoryCategoryFilterItemUi>(New("No filter", tab), "m_filter", filter,
                "m_toggle", Add<Toggle>(New("Toggle", tab)), "m_icon", Add<Image>(New("Icon", tab))));
            var slot = Add<SlotElement>(New("Slot", tab));
            slot.gameObject.SetActive(false);
            IInventoryView panel = Add<InventoryAllSlotPanelUi>(tab, "m_context", Add<UiContext>(tab), "m_filter", filter,
                "m_items", Set(new ItemCollection<InventorySlotUiData>(), "m_template", slot));
            tab.SetActive(true);

            Assert.Null(filter.ActiveCategory);
            Assert.Equal(2, panel.SlotCount);
            // Slot order is not checked, so the items are compared after sorting by name.
            var items = new[] { 0, 1 }.Select(i => panel.TryGetSlot(i, out var item) ? item.Item : null);
            Assert.Equal(new[] { ore, plate }, items.OrderBy(item => item.name));
        }

        // A slot of an inventory panel (what a slot shows is not looked at here).
        private sealed class PanelSlot : InventorySlotUi
        {
            /// <summary>
            /// Left empty; the test only checks the panel's title.
            /// </summary>
            public override void SetData(in InventorySlotUiData data) { }
        }

        [Fact]
        public void ThePanelShowsTheTitleOfAnInventoryShownAfterOneWithoutATitle()
        {
            var root = New("Panel");
            var slot = Add<PanelSlot>(New("Slot", root));
            slot.gameObject.SetActive(false);
            var title = Add<TextMeshProUGUI>(New("Title", root));
            var panel = Add<InventorySlotPanelUi>(root, "m_grid", Add<GridLayoutGroup>(New("Grid", root)), "m_title", title,
                "m_items", Set(new ItemCollection<InventorySlotUiData, InventorySlotUi>(), "m_template", slot));
            root.SetActive(true);
            InventorySlotsBase Titled(string text)
            {
                var inventory = NewInventory(2);
                Add<InventoryUiData>(inventory.gameObject, "m_inventory", inventory, "m_inventoryTitle", (LocalizedString)text);
                inventory.gameObject.SetActive(true);
                return inventory;
            }

            // An empty title hides the title object; the next inventory's title shows it again
            // with its text.
            panel.SetData(Titled(""));
            Assert.False(title.gameObject.activeSelf);
            panel.SetData(Titled("Cargo hold"));
            Assert.True(title.gameObject.activeSelf);
            Assert.Equal("Cargo hold", title.text);
        }
    }
}
