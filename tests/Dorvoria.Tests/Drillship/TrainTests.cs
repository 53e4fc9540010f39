/*
 * Runs the shared drillship through its train states and the systems tied to them. These are
 * teleporting to a site, deploying, packing and going underground, a state event, arriving at a
 * taken site, a drillship that is not functional, and a scene with no site. It then checks
 * packable modules against core slots, installing and refusing upgrades, and segments added by an
 * engine or by loading saved wagons. It also covers hull heating with damage past the redline and
 * wrecks that spawn trash parts. Build runs in the constructor, but each test calls Activate
 * itself so it can change upgrades, sites or prefabs first.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Drillship
{
    // The drillship as a train: its states at the landing sites, packing its modules, upgrades, hull temperature and wreck.
    [Collection("Engine")]
    public class TrainTests : DrillshipTest
    {
        public TrainTests() => Build();

        [Fact]
        public void TheDrillshipSurfacesDeploysAtItsSiteThenPacksAndDigsUntilItIsSafe()
        {
            Activate();
            // Teleporting to the site in the Surface state puts the train at a negative position
            // on its path.
            Train.Teleport(Site, TrainState.Surface);
            Assert.True(Train.Position < 0);
            // it surfaces from below the path's depth and digs down as deep again
            Assert.True(Train.Path.Curve.StartPosition.y <= -Train.Path.EffectiveDepth);
            // The path ends at the height it starts, to 2 decimal places.
            Assert.Equal(Train.Path.Curve.StartPosition.y, Train.Path.GetPoint(Train.Path.EndPosition).y, 2);
            // Six frames bring the train to position 0, deployed and finished, and the site
            // records it.
            RunFrames(6);
            Assert.Equal((TrainState.Deploy, true, 0f), (Train.State, Train.HasFinished, Train.Position));
            Assert.Same(Train, Site.Train);

            Train.SetTarget(Site, false);
            // Go switches to Pack at once, without a frame.
            Train.Go();
            Assert.Equal(TrainState.Pack, Train.State);
            // After 3 frames the train is underground but not yet safe. Two more frames make the
            // wagons safe while the state stays Underground.
            RunFrames(3);
            Assert.Equal(TrainState.Underground, Train.State);
            Assert.False(Wagons.IsSafe);
            RunFrames(2);
            Assert.Equal(TrainState.Underground, Train.State);
            Assert.True(Wagons.IsSafe);
        }

        [Fact]
        public void AStateEventUnderTheDrillshipRaisesItsAwakeEventOnceAtStart()
        {
            int awake = 0, notAwake = 0;
            var activatedAwake = new UnityEvent();
            activatedAwake.AddListener(() => awake++);
            var deactivatedAwake = new UnityEvent();
            deactivatedAwake.AddListener(() => notAwake++);
            // The Lights object sits under Root with Deploy as its final state, and only the awake
            // events count calls.
            Add<TrainStateEvent>(New("Lights", Root), "m_finalStates", TrainState.Deploy, "m_activated", new UnityEvent(),
                "m_deactivated", new UnityEvent(), "m_activatedAwake", activatedAwake, "m_deactivatedAwake", deactivatedAwake);
            Activate();
            RunFrames(1);
            // After Activate's frame and one more, the awake event has fired once and its opposite
            // never.
            Assert.Equal((1, 0), (awake, notAwake));
        }

        [Fact]
        public void ADrillshipArrivingAtAnOccupiedSiteStaysUnderground()
        {
            Activate();
            int blocked = 0;
            Train.LandingSiteBlocked += () => blocked++;
            // Another train holds the site before this one teleports there.
            Site.Train = Add<Train>(New("Other drillship"), "m_location", Site);

            Train.Teleport(Site, TrainState.Surface);

            // The train is left in Travel, marked finished, and the blocked event fires once.
            Assert.Equal((TrainState.Travel, true), (Train.State, Train.HasFinished));
            Assert.Equal(1, blocked);
        }

        [Fact]
        public void ADrillshipThatIsNotFunctionalDoesNotPack()
        {
            Activate();
            // A train that is not functional ignores Go: after a frame it is still deployed.
            Train.IsFunctional = false;
            Train.SetTarget(Site, false);
            Train.Go();
            RunFrames(1);
            Assert.Equal((TrainState.Deploy, true), (Train.State, Train.HasFinished));
        }

        [Fact]
        public void ADrillshipWithoutALandingSiteInItsSceneStartsTravelling()
        {
            // The site's node, the parent of Site, is deactivated and the train loses its
            // location, so the scene's only site is gone.
            Site.transform.parent.gameObject.SetActive(false);
            Set(Train, "m_location", null);
            Activate();
            RunFrames(5); // and goes on travelling
            Assert.Equal((TrainState.Travel, true), (Train.State, Train.HasFinished));
            Assert.Null(Train.Location);
            // The run must also leave no NullReferenceException in the log.
            Assert.DoesNotContain(Log, line => line.Contains("NullReferenceException"));
        }

        private PackableModule Packable(int coreSlots)
        {
            var clip = new AnimationClip();
            // Each call makes its own prefab and spawns it at (0, 0, 0). coreSlots is the number
            // of core slots it takes while running.
            var prefab = ModulePrefab("Drill", add: m => Add<PackableModule>(m.gameObject, "m_gridModule", m, "m_coreSlotCount", coreSlots,
                "m_animator", m.gameObject.AddComponent<Animator>(), "m_close", clip, "m_open", clip, "m_standby", clip, "m_run", clip));
            return Spawn(prefab, 0, 0, 0).GetComponent<PackableModule>();
        }

        [Fact]
        public void ModulesOpenInTheDeployedDrillshipAndPackWithIt()
        {
            Activate();
            var module = Packable(30);
            // Asking to run starts Opening towards Running and takes 30 slots from the core at
            // once.
            module.SetTargetState(true);
            Assert.Equal((PackableState.Opening, PackableState.Running), (module.CurrentState, module.TargetState));
            Assert.Equal(30, Core.UsedSlotCount);

            // Resetting to Pack closes the module and gives its slots back.
            Train.ResetState(TrainState.Pack, false, 0);
            Assert.Equal(PackableState.Closed, module.TargetState);
            Assert.Equal(0, Core.UsedSlotCount);

            Train.ResetState(TrainState.Deploy, false, 0); // modules deployed before open again, on stand-by
            Assert.Equal(PackableState.StandBy, module.TargetState);
            Assert.Equal(30, Core.UsedSlotCount);
        }

        [Fact]
        public void AModuleStaysPackedWithoutFreeCoreSlotsOrWhileTheDrillshipIsNotDeployed()
        {
            // A 40-slot core fits one 30-slot module but not two: 30 + 30 = 60.
            Upgrades.Core.SlotCount = 40;
            Activate();
            var first = Packable(30);
            var second = Packable(30);
            first.SetTargetState(true);
            second.SetTargetState(true);
            // The second module stays Closed and is not deployed.
            Assert.Equal((PackableState.Running, PackableState.Closed), (first.TargetState, second.TargetState));
            Assert.False(second.DeployState);

            Train.ResetState(TrainState.Underground, false, 0);
            // Underground, the request is refused although the reset freed every slot, leaving a
            // used count of 0.
            second.SetTargetState(true);
            Assert.Equal(PackableState.Closed, second.TargetState);
            Assert.Equal(0, Core.UsedSlotCount);
        }

        /// <summary>
        /// Installs one unit with no source. The return is how many were taken: 1 or 0 in these
        /// tests.
        /// </summary>
        private int Install(ItemDefinition upgrade) => Upgrades.Add(null, upgrade, PropertySetReader.EmptySet, 1);

        [Fact]
        public void ABetterHullIsInstalledAndRaisesTheRedline()
        {
            Activate();
            int changes = 0;
            Root.Subscribe<TrainUpgradesChanged>(_ => changes++);
            var hull = Asset<TrainHullItemDefinition>("ArmorBonus", 0.5f, "Temperature", 800f);

            // The install raises one TrainUpgradesChanged, and the redline follows the hull's
            // Temperature of 800.
            Assert.Equal(1, Install(hull));
            Assert.Same(hull, Upgrades.Hull);
            Assert.Equal(1, changes);
            Assert.Equal(800f, Root.GetComponent<DrillshipTemperature>().Redline);
        }

        [Fact]
        public void UpgradesNoBetterThanTheInstalledOnesOrBeyondTheCoreAreRefused()
        {
            var category = Asset<ItemCategory>();
            // Only items of this category count as general upgrades.
            Upgrades.UpgradeCategories = new[] { category };
            Activate();
            var radar = Asset<ItemDefinition>("m_category", category);

            // A hull with the same armor bonus as the installed one is refused.
            Assert.Equal(0, Install(Asset<TrainHullItemDefinition>("ArmorBonus", Upgrades.Hull.ArmorBonus)));
            // An engine needing one core slot more than the core has is refused.
            Assert.Equal(0, Install(Asset<TrainEngineItemDefinition>("MinimumCoreSlotCount", Upgrades.Core.SlotCount + 1)));
            // An item with no category is refused.
            Assert.Equal(0, Install(Asset<ItemDefinition>()));
            // There is room for one radar. Once it is installed, a second is refused and the space
            // drops to 0.
            Assert.Equal(1, Upgrades.GetSpace(radar, PropertySetReader.EmptySet, 1));
            Assert.Equal(1, Install(radar));
            Assert.Equal(0, Install(radar));
            Assert.Equal(0, Upgrades.GetSpace(radar, PropertySetReader.EmptySet, 1));
            Assert.True(Upgrades.IsInstalled(radar));
        }

        [Fact]
        public void AnEngineForMoreSegmentsAddsASegment()
        {
            var segment = New("Segment prefab");
            var wagon = Segment(segment);
            segment.SetActive(true);
            // The segment prefab is built like the first segment and becomes the last wagon
            // prefab.
            Wagons.Definition.LastWagonPrefab = wagon;
            Add<TrainUpgradeSegments>(Root, "m_wagons", Wagons, "m_events", Upgrades.Events);
            Activate();

            // The engine for 2 segments installs, and the drillship gets a second grid while
            // staying deployed.
            Assert.Equal(1, Install(Asset<TrainEngineItemDefinition>("MinimumCoreSlotCount", 50, "SegmentCount", 2)));

            Assert.Equal(2, Wagons.GridCount);
            Assert.NotSame(Grid, Wagons.GetGrid(1));
            Assert.Equal((TrainState.Deploy, true), (Train.State, Train.HasFinished));
        }

        [Fact]
        public void ALoadedWagonCountRemovesOrAddsSeveralSegmentsAtOnce()
        {
            Wagons.Definition.MiddleWagonPrefab = Segment(New("Middle prefab"));
            Wagons.Definition.LastWagonPrefab = Segment(New("Last prefab"));
            Wagons.Definition.MiddleWagonPrefab.gameObject.SetActive(true);
            Wagons.Definition.LastWagonPrefab.gameObject.SetActive(true);
            Activate();
            // Three more wagons make four segments: the original, two middles and the last.
            for (int i = 0; i < 3; i++) Wagons.AddWagon();
            var cabin = ModulePrefab("Cabin");
            // A cabin goes in the second segment, whose saved data is reused below.
            GridModule.Spawn(cabin, Wagons[1].Wagon.Grid.transform, new GridPlacement(0, 0, 4, 0));
            var saved = new DataTrainWagons();
            ((IPersistentBehaviourBase<DataTrainWagons>)Wagons).Save(saved);
            var load = (IPersistentBehaviour<DataTrainWagons>)Wagons;

            // Loading only the first segment's data removes the others, and after 5 frames only
            // the original Grid is left.
            load.Load(new DataTrainWagons { Wagons = { saved.Wagons[0] } });
            RunFrames(5);
            Assert.Equal(new[] { Grid }, Wagons.Wagons.Select(w => w.Wagon.Grid));

            // Loading all four back rebuilds the middle and last segments from their prefabs.
            load.Load(saved);
            Assert.Equal(new[] { "Segment", "Middle prefab(Clone)", "Middle prefab(Clone)", "Last prefab(Clone)" }, Wagons.Wagons.Select(w => w.Wagon.name));

            // the second saved segment goes to the last one, which stays
            load.Load(new DataTrainWagons { Wagons = { saved.Wagons[0], saved.Wagons[1] } });
            RunFrames(1);
            // Two segments remain: the original and the last, which now holds the cabin from the
            // second saved segment.
            Assert.Equal(new[] { "Segment", "Last prefab(Clone)" }, Wagons.Wagons.Select(w => w.Wagon.name));
            Assert.Equal(new[] { cabin.Item }, Wagons[1].Wagon.Grid.Modules.ToArray().Select(m => m.Item));
        }

        [Fact]
        public void TheHullHeatsUpToItsEnvironmentAndBeyondTheRedlineTheExteriorTakesDamage()
        {
            Upgrades.Hull.TemperatureFlow = 6000f; // degrees a second, up to 400 from 20
            Upgrades.Hull.DamagePerDegree = 6f; // redline at 300 degrees
            Activate();
            var exterior = Spawn(ModulePrefab("Wall", 4, AxisFlags.Right, 100), 8, 0, 4).GetComponent<Health>();
            var interior = Spawn(ModulePrefab("Cabin", 4, AxisFlags.Undefined, 100), 0, 0, 4).GetComponent<Health>();
            var temperature = Root.GetComponent<DrillshipTemperature>();

            temperature.EnvironmentTemperature = 400f;
            RunFrames(2);
            // 20 + 2 × 100 = 220. At 6000 a second, 100 a frame means a frame is 1/60 s.
            Assert.Equal(220f, temperature.Temperature, 3);
            Assert.False(exterior.IsDamaged);
            RunFrames(2); // 320 and 400 degrees: 20 and 100 degrees over the redline for a frame each
            Assert.Equal(400f, temperature.Temperature, 3);
            // At 6 per degree over the redline and per second, the hits are 20 × 6 / 60 = 2 and
            // 100 × 6 / 60 = 10, so 100 − 12 = 88.
            Assert.Equal(88f, exterior.CurrentHP, 3);
            // The interior cabin takes no heat damage.
            Assert.False(interior.IsDamaged);
        }

        // A wreck in a segment or alone, spawning trash parts that show the logo of the drillship.
        private (DrillshipTrash, GameObject) Wreck(GameObject parent, params object[] fields)
        {
            var wreck = New("Wreck", parent);
            var trash = Add<DrillshipTrash>(wreck, fields);
            // Left inactive, so the parts spawn only when Spawned turns the wreck on.
            wreck.SetActive(false);
            return (trash, wreck);
        }

        private GameObject Part(string name)
        {
            var part = New(name);
            Add<DrillshipTrashPart>(part);
            Add<DrillshipLogo>(part);
            // The part prefab has a logo component and is active, as prefab assets are.
            part.SetActive(true);
            return part;
        }

        private DrillshipTrashPart[] m_spawned = new DrillshipTrashPart[0];

        private DrillshipTrashPart[] Spawned(GameObject wreck)
        {
            var before = DrillshipTrashPart.Instances.ToArray();
            wreck.SetActive(true);
            // Parts are found as the instances that appear when the wreck turns active, and they
            // are kept for Dispose.
            return m_spawned = DrillshipTrashPart.Instances.ToArray().Except(before).ToArray();
        }

        public override void Dispose()
        {
            // Spawned parts are destroyed before the base disposes the scene and the assets.
            foreach (var part in m_spawned)
                Object.DestroyImmediate(part.gameObject);
            base.Dispose();
        }

        [Fact]
        public void AWreckSpawnsTheDrillsTrashAndItsOwnPartsWithTheLogoAtTheDrillshipsSite()
        {
            var logo = Asset<ResourceDefinition>();
            Add<DrillshipLogo>(Root, "m_logo", logo);
            Upgrades.Drill.DrillPrefabTrashes = new[] { Part("Drill A"), Part("Drill B") };
            // Drill trash index 1 picks Drill B from the drill's two prefabs, added to the wreck's
            // own hull part.
            var (_, wreck) = Wreck(Grid.transform.parent.gameObject, "m_drillTrashIndices", new[] { 1 }, "m_trash", new[] { Part("Hull part") });
            Activate();
            NewSite("Island near the wreck", wreck.transform.position); // the parts lie at the drillship's site all the same

            var parts = Spawned(wreck);

            Assert.Equal(new[] { "Drill B(Clone)", "Hull part(Clone)" }, parts.Select(p => p.name));
            // Each part records the drillship's site and the logo set on Root.
            Assert.All(parts, p => Assert.Same(Site, p.LandingSite));
            Assert.All(parts, p => Assert.Same(logo, p.GetComponent<DrillshipLogo>().LogoResource));
        }

        [Fact]
        public void AWreckOutsideADrillshipSpawnsItsAlternativePartsAtTheClosestSite()
        {
            var far = NewSite("Far island", new Vector3(500, 0, 0));
            var (trash, wreck) = Wreck(null, "m_trash", new[] { Part("Part") }, "m_alternativeTrash", new[] { Part("Alternative part") });
            wreck.transform.position = new Vector3(400, 0, 0);
            // With no parent and a Burning child as its alternative trigger, the wreck spawns its
            // alternative part.
            Set(trash, "m_alternativeTrigger", New("Burning", wreck));

            var part = Assert.Single(Spawned(wreck));

            Assert.Equal("Alternative part(Clone)", part.name);
            // The far island at x 500 is 100 away and the home island at the origin is 400 away,
            // so the far one is the closest.
            Assert.Same(far, part.LandingSite);
        }
    }
}
