/*
 * Builds the shared drillship, adds drone bay modules and drones made from scripted components,
 * and checks how a bay deals with its drone. A mining bay moves the drone's hold into the cargo
 * before sending it to a deposit. A delivery bay's call deploys its drone to a chosen place. The
 * selection UI finds nothing when no bay exists. Each bay is built before Activate, so it comes
 * alive with the drillship. The drone is spawned on the listening server afterwards and handed
 * over with SetDrone.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Dorvoria.Tests.Drillship
{
    // Drone modules of the drillship: a mining drone bay unloading its drone into the cargo and sending it to the site's ore;
    // a crew member calling a bay's drone to a place.
    [Collection("Engine")]
    public class DroneModuleTests : DrillshipTest
    {
        /// <summary>
        /// xUnit makes a new instance for each Fact, so each test gets its own drillship. The base
        /// constructor has already started the server before Build runs.
        /// </summary>
        public DroneModuleTests() => Build();

        // A drone bay module on the drillship's grid, not active until Activate.
        private HelperDroneModule Bay(string name)
        {
            var bay = New(name, Grid.gameObject);
            bay.AddComponent<NetworkIdentity>();
            // One empty clip and one animator fill every animation slot: the hatch's enable and
            // disable clips and the packable module's close, open, standby and run clips.
            var (clip, animator) = (new AnimationClip(), bay.AddComponent<Animator>());
            var hatch = Add<ToggleAnimation>(bay, "m_animator", animator, "m_enableClip", clip, "m_disableClip", clip, "m_notifications", bay.AddComponent<PlayableNotifications>());
            // The bay takes a cube of 4 by 4 by 4 grid cells and is wrapped as a packable module.
            var packable = Add<PackableModule>(bay, "m_gridModule", Add<GridModule>(bay, "SizeX", 4, "SizeY", 4, "SizeZ", 4),
                "m_animator", animator, "m_close", clip, "m_open", clip, "m_standby", clip, "m_run", clip);
            // Fields are given as name and value pairs, so renaming a field of HelperDroneModule
            // has to be followed here.
            return Add<HelperDroneModule>(bay, "m_module", packable, "m_animation", hatch, "m_target", Add<Target>(bay), "m_pivot", New("Pivot", bay).transform);
        }

        // A drone, not active: tests add its other parts first.
        private HelperDrone Drone(string name)
        {
            // Created with no parent, so the drone stays outside the drillship's hierarchy and is
            // not switched on by Activate.
            var go = New(name);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<Team>();
            return Add<HelperDrone>(go, "m_target", Add<Target>(go), "m_animator", go.AddComponent<Animator>(), "m_visible", New("Body", go));
        }

        [Fact]
        public void AMiningDroneAtItsBayIsUnloadedIntoTheCargoThenSentToAnOreDepositOfTheSite()
        {
            // Both items stack to 10. Ore is the item the bay's panel lists and the drone carries.
            // Rock only fills the cargo.
            var (ore, rock, notice) = (Asset<ItemDefinition>("m_maxStack", 10), Asset<ItemDefinition>("m_maxStack", 10), Asset<HudNotification>());
            Root.AddComponent<Team>().SetTeam(TeamId.Player);
            // The crew reads the drillship's team from the same Team on Root, set to the player.
            Add<TrainCrew>(Root, "m_drillshipTeam", Root.GetComponent<Team>());
            Root.AddComponent<OnlineCargo>();
            // With a capacity of 1 and a stack of 10, the 10 rock below fill the cargo, so the
            // drone's 5 ore have no room until the rock is removed.
            var cargo = Add<Inventory>(New("Cargo", Root), "m_capacity", 1);
            Add<OnlineCargoConnector>(cargo.gameObject, "m_inventory", cargo, "m_activeUsers", cargo.gameObject.AddComponent<ActiveUsers>());
            var deposit = New("Deposit");
            // The deposit stands 20 units along x from the site at the origin. The last assertion
            // measures the drone's destination from this point.
            deposit.transform.position = new Vector3(20, 0, 0);
            deposit.AddComponent<NetworkIdentity>();
            var location = Add<DepositLocationSurface>(deposit, "m_ore", ore, "m_deposit", Add<DepositPrefab>(New("Visuals", deposit)));
            // The site lists this deposit as its only entry, and its ore is the item in the bay's
            // panel.
            Add<LandingSiteDeposits>(Site.gameObject, "m_deposits", new[] { location });

            var module = Bay("Mining drone bay");
            var bay = module.gameObject;
            // The notice is the asset the test expects to be shown when unloading fails.
            var mining = Add<MiningDroneModule>(bay, "m_module", module, "m_itemPanel", Add<ItemDisplayPanel>(bay, "m_items", new[] { ore }), "m_cannotUnloadError", notice);
            Activate();
            deposit.SetActive(true);
            NetworkServer.Spawn(deposit);
            location.Yield = 50;
            // Ten rock at a stack of ten fill the cargo's only slot.
            cargo.Add(rock, PropertySetReader.EmptySet, 10);

            var drone = Drone("Mining drone");
            var go = drone.gameObject;
            // The hold has 2 slots, and the 5 ore take one.
            var hold = Add<Inventory>(go, "m_capacity", 2);
            Add<MiningDrone>(go, "m_drone", drone, "m_inventory", hold);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            hold.Add(ore, PropertySetReader.EmptySet, 5);
            // The bay reacts to the handover at once: the assertions below run without a frame in
            // between.
            module.SetDrone(drone);

            // No room in the cargo: the drone keeps its ore and stays; the crew is told.
            Assert.True(mining.DroneCannotUnload);
            Assert.True(HudNotifications.Contains(notice));
            // The drone is Ready with no destination and still holds all 5 ore.
            Assert.Equal((HelperDroneState.Ready, false, 5), (drone.CurrentState, drone.HasDestination, hold.GetAmount(ore)));

            // Removing the rock frees the only cargo slot. Nothing moves until the module's next
            // try.
            cargo.Remove(rock, 10);
            RunFrames(130); // the module tries again every 2 s
            notice.StopPlaying();
            Assert.False(mining.DroneCannotUnload);
            // All 5 ore are in the cargo and none are left in the hold.
            Assert.Equal((5, 0), (cargo.GetAmount(ore), hold.GetAmount(ore)));
            Assert.Equal((HelperDroneState.Deploying, true), (drone.CurrentState, drone.HasDestination));
            // The destination stands off from the deposit's centre by its radius plus the drone's
            // reach, compared to 3 decimal places. With radius r and reach d, it lies r + d from
            // (20, 0, 0).
            Assert.Equal(location.Radius + drone.GetComponent<MiningDrone>().Reach, Vector3.Distance(drone.Destination.Position, deposit.transform.position), 3);
        }

        [Fact]
        public void ACrewMemberCallsTheHelperDroneToAPlaceAndItDeploysThere()
        {
            var (item, module) = (Asset<ItemDefinition>("m_maxStack", 10), Bay("Delivery drone bay"));
            var bay = module.gameObject;
            Root.AddComponent<Team>().SetTeam(TeamId.Player);
            // The bay's stock has one slot holding 3 items. The final assertion checks that they
            // are still there after the call.
            var stock = Add<Inventory>(bay, "m_capacity", 1);
            var delivery = Add<DeliveryDroneModule>(bay, "m_module", module, "m_inventory", stock, "m_activeUsers", bay.AddComponent<ActiveUsers>());
            var call = Add<DeliveryDroneCall>(bay, "m_module", module, "m_deliveryModule", delivery, "m_deliveryIsAlternative", false);
            Activate();
            NetworkServer.Spawn(bay);
            stock.Add(item, PropertySetReader.EmptySet, 3);

            var drone = Drone("Delivery drone");
            var go = drone.gameObject;
            Add<Inventory>(go, "m_capacity", 1);
            go.SetActive(true);
            NetworkServer.Spawn(go);
            module.SetDrone(drone);

            // The alternative call of a delivery bay whose default call is the delivery: the plain deploy, the items stay.
            var target = new VerticalPlacement(new Vector3(15, 0, 5), 90f);
            call.RequestDrone(target, true);
            // The drone is deploying to exactly the requested position, and the 3 items are still
            // in stock, so nothing was loaded onto the drone.
            Assert.Equal((HelperDroneState.Deploying, true, target.Position, 3), (drone.CurrentState, drone.HasDestination, drone.Destination.Position, stock.GetAmount(item)));
        }

        [Fact]
        public void SelectingTheNextDroneWithoutCallableDronesSelectsNone()
        {
            // No bay is built and the drillship from the constructor is never activated, so the UI
            // has no callable drone to find. Only its title text is wired.
            var ui = Add<HelperDroneBaseUi>(New("Drone select"), "m_title", Add<TMPro.TextMeshProUGUI>(New("Title")));
            ui.gameObject.SetActive(true);
            // Both directions are tried, and both must leave the selection empty.
            ui.SelectNext(true);
            ui.SelectPrevious(true);
            Assert.Null(ui.SelectedModule);
        }
    }
}
