/*
 * Host-backed engine tests for ore picking, despawn timers, paint palettes and their network sync,
 * camera antialiasing and zone masks, quality profiles, terrain vegetation and detail colliders,
 * and island state cycles with blast waves. Each test builds its objects in code and then either
 * runs frames or calls the component directly. Engine-wide state such as Options.Instance and
 * QualitySettings is saved and restored in finally blocks, and created assets are destroyed there,
 * so later tests in the shared collection start from the same state.
 */
using System.Linq;
using Dorvoria.Tests.Networking;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.Universal;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.World
{
    [Collection("Engine")]
    public class WorldTests : HostTest
    {
        [Fact]
        public void APlayerPicksOreFromADepositAsFarAsHisInventoryTakesIt()
        {
            var prefab = New("PlayerPrefab");
            Add<NetworkIdentity>(prefab);
            // A capacity of 3 is what stops the second pick below the deposit's yield of 5.
            Add<Inventory>(prefab, "m_capacity", 3);
            var player = StartSingleplayer(prefab);
            var inventory = player.GetComponent<Inventory>();
            var ore = ScriptableObject.CreateInstance<ItemDefinition>();
            var deposit = New("Deposit");
            Add<NetworkIdentity>(deposit);
            var visuals = New("Visuals", deposit);
            var rock = New("Rock", visuals);
            var location = Add<DepositLocationSurface>(deposit, "m_ore", ore, "m_deposit",
                Add<DepositPrefab>(visuals, "m_parts", new[] { new DepositPrefab.Part { GameObject = rock, MinYield = 0, MaxYield = 100 } }));
            IUseComponent picking = Add<DepositPicking>(deposit, "m_deposit", location);
            deposit.SetActive(true);
            NetworkServer.Spawn(deposit);
            // Yield is set after spawning, and the trace is: nothing picked from 20 m away, then 3
            // picked (5 - 3 = 2 left), then the remaining 2 once the inventory is emptied, leaving
            // 0.
            location.Yield = 5;
            try
            {
                player.transform.position = new Vector3(0, 0, 20); // too far to reach it
                picking.Use(player);
                Assert.Equal((0, 5), (inventory.GetAmount(ore), location.Yield));
                player.transform.position = Vector3.zero;
                picking.Use(player);
                // Three slots of one ore: the rest stays in the deposit.
                Assert.Equal((3, 2, true), (inventory.GetAmount(ore), location.Yield, rock.activeSelf));
                inventory.Remove(ore, 3);
                picking.Use(player);
                Assert.Equal((2, 0, false), (inventory.GetAmount(ore), location.Yield, rock.activeSelf));
                // An emptied deposit reports that it can no longer be used.
                Assert.Equal(UseState.Disabled, picking.GetState(player));
            }
            finally
            {
                // The item asset belongs to no game object, so it is destroyed here explicitly
                // even when an assertion fails.
                Object.DestroyImmediate(ore);
            }
        }

        // A despawn timer counts only while enabled; one disabled and loaded with a saved time goes on from that time.
        [Fact]
        public void ADespawnTimerDestroysItsObjectOnlyWhileEnabledAndGoesOnFromALoadedTime()
        {
            StartSingleplayer();
            var go = New("Wreck");
            var timer = Add<DespawnTimer>(go, "m_duration", 1f);
            go.SetActive(true);
            // Disabled right after activation, so the frames below must not count toward the 1 s
            // duration.
            timer.enabled = false;
            // At the rate implied below (40 frames for about 0.67 s), 90 frames is 1.5 s, which is
            // past the 1 s duration, so survival shows that the disabled timer did not count.
            RunFrames(90);
            Assert.True(go != null);
            // Loading with IsEnabled true and 0.5 s elapsed re-enables the timer and leaves 1 -
            // 0.5 = 0.5 s to run.
            go.Load(new DataGameObject { IsEnabled = true, Components = { new DataDespawnTimer { ElapsedTime = 0.5f } } });
            Assert.True(timer.enabled);
            RunFrames(40); // 0.67 s of the 0.5 s left
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(go == null);
        }

        [Fact]
        public void APalettesDecalsArePaintedOnTheLayersTheyAreOnOnly()
        {
            var ship = New("Ship");
            // One pattern at index 0 holds all three decal slots set below.
            var palette = Add<PaintPalette>(ship, "m_patterns", new[] { new PaintPalette.Pattern(Color.red) });
            var hull = New("Hull", ship);
            var renderer = Add<MeshRenderer>(hull);
            // The renderer's material is where the decal mask and texture read back by the
            // assertions end up.
            renderer.sharedMaterial = new Material(Shader.Find("Paint job"));
            var element = Add<PaintElement>(hull, "m_renderers", new[] { new PaintElement.Element { Renderer = renderer, RendererToElement = Matrix4x4.identity } });
            Add<SinglePaintContainer>(hull, "m_elements", new[] { element });
            ship.SetActive(true);
            var logo = ScriptableObject.CreateInstance<ResourceDefinition>();
            logo.Resource = new Texture2D(4, 4);
            try
            {
                // Bit i of the decal mask stands for decal slot i, and this slot sets bit 0
                // whenever the painted layers include Exterior or Hull.
                palette.SetDecal(0, 0, new PaintDecal(Color.white) { TextureResource = logo, Layers = PaintDecalLayer.Exterior | PaintDecalLayer.Hull });
                // Slot 1 sets bit 1 for Interior, and slot 2 has no texture and sets no bit, so
                // painting with every layer gives 0b011.
                palette.SetDecal(0, 1, new PaintDecal(Color.black) { TextureResource = logo, Layers = PaintDecalLayer.Interior });
                palette.SetDecal(0, 2, new PaintDecal(Color.black)); // no texture: painted nowhere
                palette.Apply();
                // The container paints its elements with every layer of the pattern.
                Assert.Equal(0b011, renderer.material.GetInt(PaintPatternProperties.DecalMaskId));
                element.ApplyPaint(palette.GetRuntime(0), PaintDecalLayer.Interior | PaintDecalLayer.Guts, Matrix4x4.identity);
                // Interior | Guts matches only slot 1's interior decal, so bit 1 alone is set and
                // slot 0's exterior and hull decal drops out.
                Assert.Equal(0b010, renderer.material.GetInt(PaintPatternProperties.DecalMaskId));
                element.ApplyPaint(palette.GetRuntime(0), PaintDecalLayer.Hull, Matrix4x4.identity);
                // Hull matches only slot 0, giving bit 0.
                Assert.Equal(0b001, renderer.material.GetInt(PaintPatternProperties.DecalMaskId));
                // Slot 0's texture goes into the first decal texture property.
                Assert.Same(logo.Resource, renderer.material.GetTexture(PaintPatternProperties.DecalId[0]));
            }
            finally
            {
                Object.DestroyImmediate(logo.Resource);
                Object.DestroyImmediate(logo);
            }
        }

        [Fact]
        public void APaletteSendsThePatternsAndDecalsChangedSinceItWasSpawned()
        {
            var server = Add<PaintPalette>(New("Palette"), "m_patterns", new[]
            {
                new PaintPalette.Pattern(Color.red) { Tag = "hull" }, new PaintPalette.Pattern(Color.blue) { Tag = "drill" },
            });
            var client = Add<PaintPalette>(New("ClientPalette"));
            // A full-state sync copies both patterns and their tags to the empty client palette.
            Sync(server, client, true);
            Assert.Equal(new[] { "hull", "drill" }, client.Patterns.Select(p => p.Tag));

            // This tag is changed only on the client, so a changes-only sync that left it alone
            // proves the untouched pattern 0 was not resent.
            client[0].Tag = "kept";
            server.SetDecal(1, 1, new PaintDecal(Color.green) { Layers = PaintDecalLayer.Drill, Position = new Vector3(0.5f, 1f, -2f) });
            // Only pattern 1's new decal has changed since the first sync, so only it should
            // travel.
            Sync(server, client, false);
            Assert.Equal(new[] { "kept", "drill" }, client.Patterns.Select(p => p.Tag));
            var decal = client[1].Decals[1];
            Assert.Equal((PaintDecalLayer.Drill, new Vector3(0.5f, 1f, -2f)), (decal.Layers, decal.Position));
            // A decal built from one colour carries a one-entry gradient.
            Assert.Equal(Color.green, decal.Gradient.Single());
        }

        /// <summary>
        /// Round-trips one serialization through a byte buffer, and the same fullState flag is
        /// passed to both sides so that writer and reader agree on the snapshot form or the
        /// changes-only form.
        /// </summary>
        private static void Sync(PaintPalette server, PaintPalette client, bool fullState)
        {
            var writer = new NetworkWriter();
            server.OnSerialize(writer, fullState);
            client.OnDeserialize(new NetworkReader(writer.ToArray()), fullState);
        }

        [Fact]
        public void TheAntialiasingOptionSetsTheCamerasModeAndKeepsMotionVectorsForTemporalOnly()
        {
            var go = New("Camera");
            var camera = Add<Camera>(go);
            var data = Add<UniversalAdditionalCameraData>(go);
            Add<CameraOptions>(go);
            go.SetActive(true);
            // Options.Instance is shared by every test, so its setting is saved here and restored
            // in finally.
            var before = Options.Instance.Antialiasing;
            try
            {
                // Motion vectors are set beforehand so that the test can show temporal AA keeping
                // them and SMAA stripping them back to Depth only.
                camera.depthTextureMode = DepthTextureMode.Depth | DepthTextureMode.MotionVectors;
                Options.Instance.Antialiasing = AntialiasOption.TaaHigh;
                Assert.Equal(AntialiasingMode.TemporalAntiAliasing, data.antialiasing);
                Assert.Equal(DepthTextureMode.Depth | DepthTextureMode.MotionVectors, camera.depthTextureMode);
                Options.Instance.Antialiasing = AntialiasOption.SmaaLow;
                // SmaaLow maps to SMAA mode with Low quality.
                Assert.Equal((AntialiasingMode.SubpixelMorphologicalAntiAliasing, AntialiasingQuality.Low), (data.antialiasing, data.antialiasingQuality));
                Assert.Equal(DepthTextureMode.Depth, camera.depthTextureMode);
            }
            finally
            {
                Options.Instance.Antialiasing = before;
            }
        }

        [Fact]
        public void AZoneCameraShowsTheZonesItIsInAndGetsItsOwnMasksBackWhenDisabled()
        {
            var interior = Layers.GetMask(Layers.InteriorZone);
            Add<Zone>(New("Interior"), "m_layerMask", (LayerMask)interior).gameObject.SetActive(true);
            var go = New("Camera");
            var camera = Add<Camera>(go);
            var data = Add<UniversalAdditionalCameraData>(go);
            var zoneCamera = Add<ZoneCamera>(go, "m_zoneDetector", Add<ZoneDetector>(go));
            // These are the camera's masks before the zone camera starts, compared at the end to
            // show that disabling restores both exactly.
            var (culling, volumes) = (camera.cullingMask, data.volumeLayerMask.value);
            go.SetActive(true);
            // With the camera inside the interior zone, every zone layer is cleared from the
            // culling mask and only that zone's layer is added back.
            Assert.Equal((culling & ~Layers.MaskZones) | interior, camera.cullingMask);
            zoneCamera.enabled = false;
            Assert.Equal((culling, volumes), (camera.cullingMask, data.volumeLayerMask.value));
        }

        [Fact]
        public void AQualityLevelBringsItsProfileReadOnceUnlessTheSettingsAreCustom()
        {
            var options = ScriptableObject.CreateInstance<Options>();
            // Quality settings are global engine state, so the level, LOD bias, detail density and
            // mipmap limit are captured for restoring.
            var (level, lodBias, grass, mips) = (QualitySettings.GetQualityLevel(), QualitySettings.lodBias, QualitySettings.terrainDetailDensityScale, QualitySettings.globalTextureMipmapLimit);
            try
            {
                // Level 1 without custom settings loads that level's profile, with bloom, shadow
                // and SSAO all at 1.
                options.SetRenderQuality(1, false);
                Assert.Equal((1, 1, 1), (options.BloomQuality, options.ShadowQuality, options.SsaoQuality));
                float lod = options.Lod;
                // Changing the engine LOD bias and then one option marks the settings as custom.
                QualitySettings.lodBias = lod + 1;
                options.ShadowQuality = 0;
                Assert.True(options.CustomQuality);
                // With custom kept, only the level number changes and shadows stay at the custom
                // 0.
                options.SetRenderQuality(4, true);
                Assert.Equal((4, 0), (options.RenderQuality, options.ShadowQuality));
                // Without custom, level 4's profile replaces the values: bloom 2, shadow 4, SSAO
                // 4.
                options.SetRenderQuality(4, false);
                Assert.Equal((2, 4, 4), (options.BloomQuality, options.ShadowQuality, options.SsaoQuality));
                options.SetRenderQuality(1, false);
                // Back at level 1, Lod equals the value first read, not the lod + 1 written to the
                // engine.
                Assert.Equal(lod, options.Lod);
            }
            finally
            {
                QualitySettings.SetQualityLevel(level);
                (QualitySettings.lodBias, QualitySettings.terrainDetailDensityScale, QualitySettings.globalTextureMipmapLimit) = (lodBias, grass, mips);
                Object.DestroyImmediate(options);
            }
        }

        [Fact]
        public void TreesArePlacedWhereTheVegetationMaskIsRed()
        {
            var terrain = Add<Terrain>(New("Terrain"));
            terrain.terrainData = new TerrainData { size = new Vector3(100, 50, 100) };
            var trees = ScriptableObject.CreateInstance<TreeSet>();
            trees.Prefab = New("Pine");
            var (empty, layer) = (ScriptableObject.CreateInstance<VegetationLayer>(), ScriptableObject.CreateInstance<VegetationLayer>());
            (layer.Object, layer.Density, layer.MaskMean) = (trees, 0.1f, 1f);
            // A 2x1 mask over a 100x100 m terrain makes each pixel 50x100 m, with red on the left
            // and black on the right: 5000 m² / 100 m² = 50 cells × 0.1 = 5 trees.
            var mask = new Texture2D(2, 1);
            mask.SetPixels(new[] { Color.red, Color.black });
            var builder = new TerrainBuilder();
            builder.Restart(terrain);
            try
            {
                // a layer without an object is reported, and the layers after it are still placed
                builder.AddVegetation(new[] { empty, layer }, new[] { mask, mask }, new PixelCache(), 7);
                builder.Apply(terrain);
                Assert.Contains(Log, l => l.StartsWith("Unknown or missing TerrainSetObject"));
                var placed = terrain.terrainData.treeInstances;
                // 5 trees per pixel of 50x100 m at full red (density 0.1 per 10x10 m), none on black.
                Assert.Equal(5, placed.Length);
                // Normalized x from 0 to 0.5 is the left, red pixel.
                Assert.All(placed, tree => Assert.InRange(tree.position.x, 0f, 0.5f));
                Assert.Same(trees.Prefab, terrain.terrainData.treePrototypes.Single().prefab);
            }
            finally
            {
                // Cleanup runs even when an assertion fails, so the builder's temporary state does
                // not outlive the test.
                builder.Cleanup();
                foreach (var asset in new Object[] { trees, empty, layer, mask, terrain.terrainData }) Object.DestroyImmediate(asset);
            }
        }

        [Fact]
        public void ABillboardDetailsColliderKeepsTheNextOneOffItsPlaceOnATerrainAwayFromTheOrigin()
        {
            var terrain = Add<Terrain>(New("Terrain"));
            terrain.terrainData = new TerrainData { size = new Vector3(100, 50, 100) };
            // The terrain is offset from the origin, so the detail collider must be placed with
            // the terrain's position taken into account.
            terrain.transform.position = new Vector3(500, 0, 300);
            terrain.gameObject.SetActive(true);
            var grass = new DetailPrototype { prototypeTexture = new Texture2D(1, 1) };
            var builder = new TerrainBuilder { EnableCollisions = true };
            builder.Restart(terrain);
            try
            {
                int layer = builder.AddPrototype(grass);
                builder.AddDetail(layer, new Vector2(0.5f, 0.5f), 1, PlacementFlags.CollideWithDetails, 1f);
                builder.AddDetail(layer, new Vector2(0.5f, 0.5f), 1, PlacementFlags.CollideWithDetails, 1f);
                // Both details target the same spot with CollideWithDetails, so the first one's
                // collider blocks the second and only one temporary collider exists.
                Assert.Equal(1, terrain.transform.Find("TempDetailColliders").childCount);
            }
            finally
            {
                builder.Cleanup();
                foreach (var asset in new Object[] { grass.prototypeTexture, terrain.terrainData }) Object.DestroyImmediate(asset);
            }
        }

        /// <summary>
        /// Creates a named island state asset with its length in seconds, and each caller destroys
        /// the assets it creates in finally.
        /// </summary>
        private IslandState State(string name, float length)
        {
            var state = ScriptableObject.CreateInstance<IslandState>();
            state.name = name;
            return Set(state, "m_lengthSeconds", length);
        }

        [Fact]
        public void AnIslandMadePeacefulCyclesItsNormalStateAloneWithNoEruptionAhead()
        {
            var (normal, warning, eruption) = (State("Normal", 60), State("Warning", 20), State("Eruption", 10));
            var go = New("Island");
            var island = Add<Island>(go, "m_states", new[] { normal, warning, eruption }, "m_eruptionState", eruption, "m_normal", normal);
            go.SetActive(true);
            try
            {
                // Of the states normal, warning and eruption, the one before the eruption is
                // warning.
                Assert.Same(warning, island.BeforeEruptionState);
                IslandZalrotecStopEruptions.SetPeacefulIsland();
                // After the peaceful call only the normal state remains, and the cycle becomes its
                // 60 s.
                Assert.Equal(new[] { normal }, island.States.ToArray());
                Assert.Equal(normal.LengthSeconds, island.CycleLength);
                // With no eruption left, the current state is no longer the state before an
                // eruption.
                Assert.NotSame(island.State, island.BeforeEruptionState);
                // given states with an eruption again, it takes their cycle length and the state before their eruption
                island.SetStates(new[] { normal, eruption }, 0, forceReactivate: false);
                // Normal 60 s + eruption 10 s = 70 s, and normal now comes right before the
                // eruption.
                Assert.Equal((70f, normal), (island.CycleLength, island.BeforeEruptionState));
            }
            finally
            {
                foreach (var asset in new Object[] { normal, warning, eruption }) Object.DestroyImmediate(asset);
            }
        }

        [Fact]
        public void ABlastWaveWithoutAVolumeDisablesItsTriggerWhenTheBlastEnds()
        {
            var (normal, eruption) = (State("Normal", 1000), State("Eruption", 1000));
            var go = New("Island");
            var island = Add<Island>(go, "m_states", new[] { normal, eruption }, "m_eruptionState", eruption, "m_normal", normal);
            var wave = New("BlastWave");
            var trigger = Add<SphereCollider>(wave);
            trigger.enabled = false;
            // The radius grows from 10 to 20 at 10 per second, so the wave lasts 1 s, plus 1 s of
            // extra time.
            Add<BlastWave>(wave, "IslandState", eruption, "StartRadius", 10f, "MaxRadius", 20f, "Speed", 10f, "ExtraDuration", 1f, "OptionalTrigger", trigger);
            go.SetActive(true);
            wave.SetActive(true);
            try
            {
                island.SetStateEditor(1, 0.0005f); // 0.5 s into the eruption: the wave is half way
                RunFrames(1);
                Assert.True(trigger.enabled);
                // As the note says, this is 0.5 s into the eruption, so the radius is 10 + 0.5 ×
                // 10 = 15, inside 14 to 16.
                Assert.InRange(trigger.radius, 14f, 16f);
                island.SetStateEditor(1, 0.5f); // long after the wave and its extra time
                RunFrames(1);
                // Well past the 1 s wave and its 1 s extra time, the trigger is turned off again.
                Assert.False(trigger.enabled);
            }
            finally
            {
                foreach (var asset in new Object[] { normal, eruption }) Object.DestroyImmediate(asset);
            }
        }
    }
}
