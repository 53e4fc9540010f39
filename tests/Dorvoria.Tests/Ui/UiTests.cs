/*
 * Several tests change state shared by the whole process: the current language, `Time.timeScale`,
 * the notification list, a network host, saved game files, named assets and the runtime asset
 * database. Tests that write save files or register assets undo that in `finally` blocks.
 * `Dispose` resets the rest after every test. Scene objects are built with `New` and `Add` from
 * the base class, and most tests activate the root object last, so that each component starts with
 * all its references set.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Dorvoria.Tests.Ui
{
    // The game's texts, screens, tooltips, HUD markers and notices, and help pages. Texts come from a language file of the
    // test (xx.json); the default language is set again afterwards.
    [Collection("Engine")]
    public class UiTests : SceneTest
    {
        /// <summary>
        /// Deleted in `Dispose`, so the test language never stays on disk.
        /// </summary>
        private static readonly string LanguageFile = Path.Combine(LocalizationManager.Folder, "xx.json");

        /// <summary>
        /// The file is written before the language is selected, so the selection reads the new
        /// texts. One test calls this twice and expects the texts from the second file to apply.
        /// </summary>
        private static void UseLanguage(string texts)
        {
            Directory.CreateDirectory(LocalizationManager.Folder);
            File.WriteAllText(LanguageFile, texts);
            LocalizationManager.SetLanguage("xx");
        }

        [Fact]
        public void AKeyMadeFromTheAssetNameShowsTheLanguagesText()
        {
            // Created in code, so it is destroyed at the end of the test.
            var message = ScriptableObject.CreateInstance<HudMessageAsset>();
            message.name = "drillReady";
            message.TitleLocalization = "Drill ready";
            // The key is built as `hud.message.` plus the asset name plus `.title`. With the name
            // "drillReady", this gives the key the language file defines.
            UseLanguage("{ \"hud.message.drillReady.title\": \"Foreuse prête\" }");
            // Ids are generated after the asset has its name, since the key is made from that
            // name.
            message.GenerateIds();
            // The assignment converts the asset into its data through a conversion the asset type
            // defines.
            HudMessageData data = message;
            Assert.Equal("Foreuse prête", data.Title.Text);
            Object.DestroyImmediate(message);
        }

        [Fact]
        public void ALocalizedBehaviourFormatsItsTextAgainWhenTheLanguageChanges()
        {
            // An empty language file holds no texts at all.
            UseLanguage("{}");
            var text = Add<TextMeshProUGUI>(New("Version"));
            Add<VersionText>(text.gameObject, "m_id", "menu.version", "m_format", "{0} ({1})", "m_comment", "", "m_text", text);
            text.gameObject.SetActive(true);
            // With no text for the id, the id itself is shown.
            Assert.Equal("menu.version", text.text);
            UseLanguage("{ \"menu.version\": \"Version {0}, {1}\" }");
            // The two format arguments are the application version and "EarlyAccess". The text
            // changes without any call to the component, only through the change of language.
            Assert.Equal($"Version {Application.version}, EarlyAccess", text.text);
        }

        [Fact]
        public void TheMainMenuStacksItsScreensAndResumesTheGameWhenTheLastOneHides()
        {
            var root = New("MainMenu");
            var manager = Add<MainMenuManager>(root);
            var menu = Add<MenuUtils>(root);
            var title = Add<UiScreen>(New("Title", root));
            var options = Add<UiScreen>(New("Options", root));
            title.gameObject.SetActive(false);
            options.gameObject.SetActive(false);
            root.SetActive(true);

            // Opening through `MenuUtils` replaces what is open: after options and then title,
            // only title is on the stack and options is hidden.
            menu.OpenMainMenu(options);
            menu.OpenMainMenu(title);
            Assert.Same(manager, UiScreenManager<MainMenuManager>.Instance);
            Assert.Equal(new[] { title }, manager.ScreenStack);
            Assert.False(options.gameObject.activeSelf);
            // Set by the test to stand for a paused game.
            Time.timeScale = 0f;
            // `Open` stacks options over title and hides title. The game stays paused while a
            // screen is open.
            manager.Open(options);
            Assert.False(title.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            // Closing the top screen shows the one under it again.
            Assert.True(manager.CloseTop());
            Assert.True(title.gameObject.activeSelf);
            Assert.True(manager.CloseTop());
            // With the stack empty, `CloseTop` returns false.
            Assert.False(manager.CloseTop());
            Assert.False(manager.IsActive);
            // Closing the last screen deactivates the menu and sets the time scale back to 1.
            Assert.Equal(1f, Time.timeScale);
        }

        // A desk's window stays open when its user stands up; closed by the player, it opens again at the next use.
        [Fact]
        public void AKeepOpenWindowClosedAfterItsUserLeftOpensAgainAtTheNextUse()
        {
            // No player is created automatically; the test builds its own player object.
            var host = New("Network").AddComponent<NetworkManager>();
            host.autoCreatePlayer = false;
            host.StartHost();
            var manager = Add<GameWindowManager>(New("Windows"));
            manager.gameObject.SetActive(true);
            // The window prefab is registered under the name "Desk", which the desk's window
            // component refers to. The `finally` block clears the name again.
            NamedAssetStorage.SetAsset("Desk", Add<GameWindow>(New("Desk", New("Prefabs"))).gameObject);
            var desk = Add<ActiveUsers>(New("Desk"));
            Add<ActiveUserGameWindow>(desk.gameObject, "m_window", "Desk", "m_keepOpen", true);
            desk.gameObject.SetActive(true);
            var player = New("Player");
            var user = Add<User>(player);
            Add<ActiveUserWindowActivation>(player, "m_user", user);
            player.SetActive(true);
            try
            {
                user.Use(desk);
                var window = Assert.IsType<GameWindow>(manager.TopScreen);
                // The user leaves the desk, and the keep-open window stays on top.
                user.Use(null);
                Assert.Same(window, manager.TopScreen);
                // The player closes the window. The next use must open the same instance again.
                Assert.True(manager.CloseTop());
                RunFrames(1);
                user.Use(desk);
                RunFrames(2);
                Assert.Same(desk, (ActiveUsers)user.UseObject);
                Assert.Same(window, manager.TopScreen);
            }
            finally { NamedAssetStorage.SetAsset("Desk", null); }
        }

        [Fact]
        public void AnIncompatibleLastSaveOpensTheErrorScreenAsOneInstanceUnderTheMenu()
        {
            // The version and scene written into this file make the loader treat the save as
            // incompatible.
            var save = new SavedGame("tests-incompatible");
            Directory.CreateDirectory(SavedGame.Directory);
            File.WriteAllText(save.Path, "{ \"Version\": \"1.18.9\", \"Scene\": \"Tests\" }");
            var root = New("MainMenu");
            var manager = Add<MainMenuManager>(root);
            var error = Add<UiScreen>(New("Incompatible", New("Prefabs")));
            var load = Add<LoadLastSave>(root, "m_button", Add<Button>(New("Continue", root)), "m_compatibilityError", error);
            root.SetActive(true);
            try
            {
                load.Load();
                var shown = manager.TopScreen;
                // The error screen is created under the menu's root, not under the prefab's
                // parent.
                Assert.Same(root.transform, shown.transform.parent);
                Assert.True(manager.CloseTop());
                load.Load();
                // After closing, a second load shows the same instance again instead of creating
                // another.
                Assert.Same(shown, manager.TopScreen);
            }
            finally { save.Delete(); }
        }

        [Fact]
        public void ASaveIsDeletedWhenItsDeleteDialogIsSubmitted()
        {
            var save = new SavedGame("tests-delete");
            Directory.CreateDirectory(SavedGame.Directory);
            File.WriteAllText(save.Path, "{}");
            var root = New("MainMenu");
            var manager = Add<MainMenuManager>(root);
            var dialog = Add<UiScreen>(New("DeleteSave", New("Prefabs")));
            dialog.gameObject.AddComponent<UiDialog>();
            TextMeshProUGUI Text(string name) => Add<TextMeshProUGUI>(New(name, root));
            // The slot's fields are named partly with and partly without the `m_` prefix, and each
            // name must match the component exactly.
            var slot = Add<SaveLoadButton>(New("Slot", New("Slots")), "m_save", save, "DeleteSaveScreen", dialog, "Button", Add<Button>(New("Button", root)),
                "Name", Text("Name"), "Description", Text("Description"), "Version", Text("Version"), "Hover", Add<UiHover>(New("Hover", root)), "Thumbnail", Add<RawImage>(New("Thumbnail", root)));
            root.SetActive(true);
            // Deleting from the slot only opens the dialog; the file is still there.
            slot.Delete();
            Assert.True(save.Exists);
            manager.TopScreen.GetComponent<UiDialog>().Submit();
            Assert.False(save.Exists);
            // Submitting removes the file and closes the dialog, which leaves no screen open.
            Assert.Null(manager.TopScreen);
        }

        [Fact]
        public void ASaveSlotGivenAnotherSaveShowsThatSavesScreenshot()
        {
            // Writes an empty save with a screenshot 10 pixels high and `width` pixels wide. The
            // width is then enough to tell which screenshot a slot shows.
            SavedGame Saved(string name, int width)
            {
                var save = new SavedGame(name);
                Directory.CreateDirectory(SavedGame.Directory);
                File.WriteAllText(save.Path, "{}");
                File.WriteAllBytes(save.ScreenshotPath, new Texture2D(width, 10).EncodeToPNG());
                return save;
            }
            var (first, second) = (Saved("tests-first", 16), Saved("tests-second", 32));
            var root = New("Saves");
            TextMeshProUGUI Text(string name) => Add<TextMeshProUGUI>(New(name, root));
            var thumbnail = Add<RawImage>(New("Thumbnail", root));
            var slot = Add<SaveLoadButton>(New("Slot", root), "m_save", first, "Button", Add<Button>(New("Button", root)), "Name", Text("Name"),
                "Description", Text("Description"), "Version", Text("Version"), "Hover", Add<UiHover>(New("Hover", root)), "Thumbnail", thumbnail);
            root.SetActive(true);
            try
            {
                // The first save's screenshot is 16 pixels wide.
                Assert.Equal(16, thumbnail.texture.width);
                slot.SetData(second, "Second");
                // After `SetData`, the slot shows the second save's 32-pixel screenshot.
                Assert.Equal(32, thumbnail.texture.width);
            }
            finally { first.Delete(); second.Delete(); }
        }

        [Fact]
        public void ATooltipShowsTheTextItWasGivenWhileThePointerIsOverItsElement()
        {
            var item = New("Category");
            var tooltip = New("Tooltip", item);
            var label = Add<TextMeshProUGUI>(New("Label", tooltip));
            var ui = Add<InventoryCategoryFilterItemUi>(item, "m_filter", Add<InventoryCategoryFilter>(New("Filter")), "m_toggle", Add<Toggle>(New("Toggle", item)),
                "m_icon", Add<Image>(New("Icon", item)), "m_tooltip", Add<TooltipText>(item, "m_tooltip", tooltip, "m_label", label));
            // The tooltip starts hidden, so showing it can be observed.
            tooltip.SetActive(false);
            item.SetActive(true);
            var category = ScriptableObject.CreateInstance<ItemCategory>();
            // The category's name is the text the tooltip is expected to show.
            category.name = "Tools";
            ui.SetData(category);
            ExecuteEvents.Execute(item, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.True(tooltip.activeSelf);
            Assert.Equal("Tools", label.text);
            ExecuteEvents.Execute(item, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            Assert.False(tooltip.activeSelf);

            // Without a category, entering the element no longer shows the tooltip.
            ui.SetData(null);
            ExecuteEvents.Execute(item, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.False(tooltip.activeSelf);
            Object.DestroyImmediate(category);
        }

        [Fact]
        public void AHudMarkerGetsItsElementOnTheScreenOrAtItsEdgeUntilItIsRemoved()
        {
            var hud = New("Hud");
            // The HUD is sized as a 1920 × 1080 screen.
            hud.AddComponent<RectTransform>().sizeDelta = new Vector2(1920, 1080);
            var markers = hud.AddComponent<CameraHudMarkers>();
            markers.Screen = hud.AddComponent<Canvas>();
            // The camera is a child of the HUD at the origin, with its default orientation.
            markers.Camera = New("Camera", hud).AddComponent<Camera>();
            var elementPrefab = New("MarkerUi", New("Prefabs"));
            elementPrefab.AddComponent<RectTransform>();
            var ship = Add<PrefabHudMarker>(New("Ship"), "m_uiElementPrefab", elementPrefab.AddComponent<HudMarkerElement>(), "m_visibilityDistance", 100f);
            // 50 units in front of the camera and within the visibility distance of 100, so the
            // marker is on screen.
            ship.transform.position = new Vector3(0, 0, 50);
            hud.SetActive(true);
            ship.gameObject.SetActive(true);
            RunFrames(1);

            var element = Assert.Single(hud.GetComponentsInChildren<HudMarkerElement>());
            Assert.Same(ship, element.Source);
            Assert.True(element.IsOnScreen);
            // Behind the camera, the element is placed at the screen's edge and no longer counts
            // as on screen.
            ship.transform.position = new Vector3(10, 0, -50);
            ship.UpdatePosition();
            RunFrames(1);
            Assert.False(element.IsOnScreen);
            // 500 units away is past the visibility distance of 100, so the element is hidden.
            ship.transform.position = new Vector3(0, 0, 500);
            ship.UpdatePosition();
            RunFrames(1);
            Assert.False(element.gameObject.activeSelf);
            ship.gameObject.SetActive(false);
            RunFrames(1);
            // The element is destroyed with its marker. Unity's `==` reports a destroyed object as
            // null, which `Assert.Null` would not see.
            Assert.True(element == null);
        }

        [Fact]
        public void ANoticeShowsItsLocalizedTextWithItsArgumentsUntilItStops()
        {
            var notice = ScriptableObject.CreateInstance<HudNotification>();
            notice.name = "drillBroken";
            // The notice's own text is the fallback. The language file's text replaces it and adds
            // a `{0}` placeholder.
            notice.Text = new LocalizedString("hud.notification.drillBroken", "Drill broken", null);
            UseLanguage("{ \"hud.notification.drillBroken\": \"Drill broken, {0} s to repair\" }");
            var display = New("Notices");
            var template = Add<TextMeshProUGUI>(New("Notice", New("Templates")));
            Add<HudNotificationDisplay>(display, "m_container", New("List", display), "m_template", template.gameObject);
            display.SetActive(true);

            // The argument 30 fills `{0}`, giving "Drill broken, 30 s to repair".
            HudNotifications.Add(notice, 30);
            RunFrames(1);
            var shown = display.GetComponentsInChildren<TextMeshProUGUI>();
            Assert.Equal("Drill broken, 30 s to repair", Assert.Single(shown).text);
            // Stopping the notice removes its shown text.
            notice.StopPlaying();
            RunFrames(1);
            Assert.Empty(display.GetComponentsInChildren<TextMeshProUGUI>());

            // An unknown name logs that it was not found, but the name is still kept in the list.
            // It is removed here so that it does not carry into other tests.
            HudNotifications.Add("noSuchNotice");
            Assert.Contains(Log, line => line.Contains("'noSuchNotice' not found"));
            Assert.True(HudNotifications.Contains("noSuchNotice"));
            HudNotifications.Remove("noSuchNotice");
            Object.DestroyImmediate(notice);
        }

        [Fact]
        public void TheHelpScreenListsThePagesThatHelpCommandsEnabled()
        {
            var player = New("Player", New("Prefabs"));
            player.AddComponent<NetworkIdentity>(); player.AddComponent<Player>();
            var host = New("NetworkManager").AddComponent<NetworkManager>();
            // Starting the host creates a `Player` from this prefab. `Dispose` destroys it.
            host.playerPrefab = player;
            host.StartHost();
            var helpPages = New("HelpPages");
            helpPages.AddComponent<NetworkIdentity>(); helpPages.AddComponent<EnabledHelpPages>();
            helpPages.SetActive(true);
            // Only the "drills" page is enabled, and the help screen must list only pages enabled
            // this way.
            Help.RunCommandServer("drills");

            var screen = New("Help");
            var list = New("List", screen);
            var templates = New("Templates");
            var g = New("Group", templates);
            var group = Add<HelpListGroupUi>(g, "m_label", g.AddComponent<TextMeshProUGUI>(), "m_itemContainer", g, "m_toggle", g.AddComponent<Toggle>());
            var i = New("Item", templates);
            var item = Add<HelpListElementUi>(i, "m_label", i.AddComponent<TextMeshProUGUI>(), "m_toggle", i.AddComponent<Toggle>(), "m_unreadMark", New("Unread", i));
            var pages = New("Pages", screen);
            Add<HelpPageGroup>(pages, "m_groupName", new LocalizedString("Machines"));
            // Two pages are defined, but "cranes" was never enabled.
            Add<HelpPageUI>(New("Drills", pages), "m_pageId", "drills", "m_pageName", new LocalizedString("Drills"));
            Add<HelpPageUI>(New("Cranes", pages), "m_pageId", "cranes", "m_pageName", new LocalizedString("Cranes"));
            var title = Add<TextMeshProUGUI>(New("Title", screen));
            var (back, forward) = (InputActionReference.Create(new InputAction("Back")), InputActionReference.Create(new InputAction("Forward")));
            Add<HelpScreenUI>(screen, "m_pageList", list, "m_pageListGroupTemplate", group, "m_pageListItemTemplate", item, "m_pageContainer", pages, "m_title", title, "m_historyBack", back, "m_historyForward", forward);
            screen.SetActive(true);
            // The only listed page, "Drills", is also the one opened, so its name is the title.
            Assert.Equal("Drills", title.text);
            Assert.Equal(new[] { "Drills" }, list.GetComponentsInChildren<HelpListElementUi>().Select(e => e.Label.text));
            Object.DestroyImmediate(back);
            Object.DestroyImmediate(forward);
        }

        [Fact]
        public void TheHelpInfoOfACogShowsTheRangeOfItsGun()
        {
            // The stat is named "Range" and added to the runtime asset database. The `finally`
            // block disables and destroys it.
            var range = Definition.Create<ItemStat>(new GUID(29, 0, 0, 1));
            range.name = "Range";
            RuntimeAssetDatabase.Add(range);
            var ammo = ScriptableObject.CreateInstance<AmmoDefinition>();
            ammo.AmmoStats = AmmoStats.Default;
            var cog = New("Cog", New("Prefabs"));
            var gun = New("Gun", cog);
            // The gun sits in the cog prefab with a reloader whose ammo has the default stats. The
            // help info reads the range from these.
            Add<WeaponReloaderNoAmmo>(gun, "m_weapon", Add<Weapon>(gun), "m_definition", ammo);
            var info = New("Cog info");
            var text = Add<TextMeshProUGUI>(New("Range", info));
            Add<HelpCogInfo>(info, "m_cogPrefab", cog, "m_maximumRange", text);
            try
            {
                info.SetActive(true);
                // The maximum range is shown as "30" with the default ammo stats.
                Assert.Equal("30", text.text);
            }
            finally
            {
                // The stat is taken out of the build and destroyed, and so is the ammo created in
                // code.
                RuntimeAssetDatabase.EnableInBuild(range.AssetId, false);
                Object.DestroyImmediate(range);
                Object.DestroyImmediate(ammo);
            }
        }

        // A chat list that fits its view: the scroll hotkeys leave its scrollbar where it is.
        [Fact]
        public void TheScrollHotkeysLeaveTheScrollbarOfAListThatFits()
        {
            var chat = New("Chat");
            // A scrollbar size of 1 means the list fits its view, and it starts at value 1.
            var scroll = Add<Scrollbar>(chat, "m_Size", 1f, "m_Value", 1f);
            var (down, up) = (InputActionReference.Create(new InputAction("Down")), InputActionReference.Create(new InputAction("Up")));
            Add<ScrollbarHotkey>(chat, "m_scroll", scroll, "m_scrollDown", down, "m_scrollUp", up);
            chat.SetActive(true);
            // After two frames with the hotkeys active, the value must still be 1.
            RunFrames(2);
            Assert.Equal(1f, scroll.value);
            Object.DestroyImmediate(down);
            Object.DestroyImmediate(up);
        }

        // An empty slot of the toolbar shows no icon and no tooltip, frame after frame.
        [Fact]
        public void AnEmptyToolbarSlotShowsNoToolAndNoTooltip()
        {
            var player = New("Player");
            // The inventory has two slots and no items, so every toolbar slot is empty.
            var tools = Add<Tools>(player, "m_inventory", Add<Inventory>(player, "m_capacity", 2));
            var key = InputActionReference.Create(new InputAction("Slot 1"));
            var input = Add<ToolbarInput>(player, "m_tools", tools, "m_toolbar", Add<ToolbarConfig>(player), "m_slots", new[] { key });
            var hud = New("Toolbar");
            var toolbar = Add<ToolbarUi>(hud, "m_toolbarInput", input);
            toolbar.enabled = false;
            var slot = New("Slot", hud);
            var tooltip = New("Tooltip", slot);
            var label = Add<TextMeshProUGUI>(New("Label", tooltip));
            var icon = Add<Image>(New("Icon", slot));
            Add<ToolbarItem>(slot, "m_toolbar", toolbar, "m_toggle", Add<Toggle>(slot), "m_icon", icon, "m_iconCanvas", Add<Canvas>(icon.gameObject),
                "m_text", Add<TextMeshProUGUI>(New("Key", slot)), "m_tooltip", Add<TooltipText>(slot, "m_tooltip", tooltip, "m_label", label), "m_bar", Add<Image>(New("Bar", slot)));
            hud.SetActive(true);
            // Two frames give the toolbar slot time to refresh at least twice with nothing in it.
            RunFrames(2);
            // Entering the empty slot must show no tooltip, and must not fail with a null
            // exception.
            ExecuteEvents.Execute(slot, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
            Assert.False(icon.enabled);
            Assert.False(tooltip.activeSelf);
            Assert.DoesNotContain(Log, line => line.Contains("NullReferenceException"));
            Object.DestroyImmediate(key);
        }

        [Fact]
        public void ANewsImageThatCannotBeDownloadedShowsNothingAndIsNotCached()
        {
            var image = Add<Image>(New("News image"));
            var web = Add<WebImage>(image.gameObject, "m_image", image);
            image.gameObject.SetActive(true);
            web.SetImageURL("https://news.invalid/drillship.png"); // no network: the request fails
            RunFrames(2);
            // A failed download leaves the image without a sprite and logs no exception.
            Assert.DoesNotContain(Log, line => line.Contains("Exception"));
            Assert.Null(image.overrideSprite);
            // Nothing is cached under the URL, so a later request would try the download again.
            Assert.False(WebImage.Cache.ContainsKey("https://news.invalid/drillship.png"));
        }

        [Fact]
        public void TheDrillshipDataWindowWaitsWithoutADrillship()
        {
            var window = New("Drillship data");
            var noDrillship = New("No drillship", window);
            // The context is given the object it shows when there is no drillship.
            var context = Add<DrillshipScreenUiContext>(window, "m_noDrillship", noDrillship);
            TextMeshProUGUI Text(string name) => Add<TextMeshProUGUI>(New(name, window));
            Add<DrillshipDataWindowUi>(window, "m_ui", context, "m_energyCurrentDataField", Text("Energy"), "m_energyIntakeDataField", Text("Intake"),
                "m_energyOuttakeDataField", Text("Outtake"), "m_energyMaxOuttakeDataField", Text("Max outtake"), "m_coreSlotsDataField", Text("Core slots"),
                "m_currentStateIcon", Add<Image>(New("State", window)));
            window.SetActive(true);
            RunFrames(150); // energy is read every 2 s
            Assert.DoesNotContain(Log, line => line.Contains("Exception"));
            // After the wait, the "no drillship" object is shown and the window has logged no
            // exception.
            Assert.True(noDrillship.activeSelf);
        }

        [Fact]
        public void TheMapsDamageOverlayFadesWithoutADrillship()
        {
            var map = New("Map");
            Add<UiContext>(map);
            var overlay = Add<Image>(New("Overlay", map));
            // The overlay starts fully opaque, so any fading shows as a drop in alpha.
            overlay.color = Color.white;
            var destroyed = New("Module destroyed", map);
            // Every reference the component uses is set, so that its frame without a drillship
            // runs through.
            Add<MapDamageUi>(New("Damage", map), "m_deathUi", new[] { New("Drillship lost", map) }, "m_overlay", overlay, "m_moduleDestroyedRoot", destroyed,
                "m_moduleDestroyedIcon", Add<Image>(New("Icon", destroyed)), "m_moduleDestroyedName", Add<TextMeshProUGUI>(New("Name", destroyed)));
            map.SetActive(true);
            RunFrames(1);
            // Deactivating the map after one frame must also run without an exception.
            map.SetActive(false);
            Assert.DoesNotContain(Log, line => line.Contains("Exception"));
            // The alpha has dropped below 1, so the overlay faded even though there was no
            // drillship.
            Assert.True(overlay.color.a < 1f);
        }

        [Fact]
        public void AColorPickerShownForAnotherColorLeavesThePreviousOneAsItWas()
        {
            var go = New("Color picker");
            Slider Slider(string name) => Add<Slider>(New(name, go));
            var picker = Add<ColorPickerUI>(go, "m_preview", Add<Image>(New("Preview", go)), "m_hue", Slider("Hue"), "m_saturation", Slider("Saturation"),
                "m_value", Slider("Value"), "m_metalness", Slider("Metalness"), "m_metalnessText", New("Metalness text", go), "m_alphaText", New("Alpha text", go));
            go.SetActive(true);
            // Each list collects the colours one showing reports back.
            var (first, second) = (new System.Collections.Generic.List<Color>(), new System.Collections.Generic.List<Color>());
            var moss = new Color(0.2f, 0.4f, 0.3f, 0.5f);
            picker.Show(Color.red, false, Vector2.zero, first.Add);
            // Showing the picker again for moss while the red showing is open replaces that
            // showing.
            picker.Show(moss, false, Vector2.zero, second.Add);
            picker.Cancel();
            // Cancelling reports nothing to either showing.
            Assert.Empty(first);
            Assert.Empty(second); // cancelled at the colour it was shown with
            // The picker keeps the colour it was last shown with.
            Assert.Equal(moss, picker.Color);
        }

        public override void Dispose()
        {
            // Remove the test language and switch back to the default one.
            if (File.Exists(LanguageFile)) File.Delete(LanguageFile);
            LocalizationManager.SetLanguage(LocalizationManager.DefaultLanguageCode);
            // Undoes the pause that the main menu test may leave.
            Time.timeScale = 1f;
            // Removes the notice another test added, so it does not carry into the next test.
            HudNotifications.Remove("drillBroken");
            // Stops any host a test started, then destroys the `Player` objects the host created.
            // `base.Dispose` runs last, once this state has been reset.
            NetworkManager.Shutdown();
            foreach (var player in Object.FindObjectsByType<Player>(FindObjectsSortMode.None)) Object.DestroyImmediate(player.gameObject);
            base.Dispose();
        }
    }
}
