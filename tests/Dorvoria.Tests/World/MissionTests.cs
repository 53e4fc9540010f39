/*
 * Scene tests in the shared Engine collection that build crew missions and structures out of bare
 * game objects. They drive them by activating objects, calling PostLoad and raising a death event.
 * They check the missions' running state and whether the crew brain gets enabled.
 */
using UnityEngine;
using Xunit;

namespace Dorvoria.Tests.World
{
    // Cog missions started by enabling their game object and kept over a load, and the structures they place.
    [Collection("Engine")]
    public class MissionTests : SceneTest
    {
        [Fact]
        public void AWorkMissionStartsOnlyWhereItFindsALocationAndAStructureMissionKeepsRunningAfterALoad()
        {
            var crew = New("Crew");
            var brain = Add<StandaloneCrewBrain>(crew, "m_missionReference", crew.AddComponent<MissionReference>());
            // The brain starts disabled so that the assertions can tell whether the mission or
            // structure turned it on.
            brain.enabled = false;
            var mission = Add<CogWorkMission>(New("Mission"), "m_standaloneCrewBrain", brain,
                "m_standaloneCrewLocations", new[] { crew.AddComponent<AgentSpawnLocations>() });
            // Activating runs the mission's start path with no mission location in the scene, so
            // it is expected to stay stopped and deactivate its own object.
            mission.gameObject.SetActive(true);
            Assert.False(mission.IsRunning);
            Assert.False(mission.gameObject.activeSelf);

            var structure = New("Structure");
            structure.AddComponent<GameObjectEvents>();
            // Fields are set as if loaded mid-run, so PostLoad is the only path that can restart
            // it.
            var loaded = Add<CogWorkMission>(New("Loaded"), "m_isRunning", true, "m_structure", Add<Structure>(structure), "m_location", New("Location").AddComponent<CogMissionLocation>());
            ((IPersistentBehaviourPostLoad)loaded).PostLoad();
            Assert.True(loaded.IsRunning);
            // Killing the structure through its events component must clear the mission's
            // reference to it.
            structure.GetComponent<GameObjectEvents>().Raise(new DeathEvent(null, DamageType.Melee));
            Assert.Null(loaded.Structure);
        }

        [Fact]
        public void AStructureDeployedOutsideALocationStillStartsItsCrew()
        {
            var structure = New("Structure", New("Island"));
            var crew = Add<StandaloneCrew>(New("Crew", structure));
            var brain = Add<StandaloneCrewBrain>(crew.gameObject, "m_missionReference", crew.gameObject.AddComponent<MissionReference>(), "m_crew", new[] { crew });
            // Disabled first, so the later enabled check shows that Deploy turned it on.
            brain.enabled = false;
            Add<Structure>(structure, "m_standaloneCrewBrain", brain).Deploy();
            Assert.True(brain.enabled);
        }
    }
}
