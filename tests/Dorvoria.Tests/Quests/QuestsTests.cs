/*
 * Quest tests that build each quest from a task component and run it through the quest system, the
 * player's quest screens and the backpack. The task component is placed on a quest object and
 * configured with name and value pairs. It is then wrapped in a quest with player, game or event
 * conditions. `StartQuests` hands the quests over and returns their manager, whose `Quests` list
 * keeps the order they were given in. Each test then starts or accepts quests, runs frames so that
 * the quest state and screens refresh, and checks the quest's state, its action's progress, the
 * screens' elements and the rewards in the backpack.
 */
using System.Collections.Generic;
using Rock.Quests;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Dorvoria.Tests.Quests
{
    [Collection("Engine")]
    public class QuestsTests : QuestTest
    {
        /// <summary>
        /// A player quest whose single task is to destroy `target`, with a fresh task description.
        /// Extra name and value pairs such as `"m_repeatable", false` or `"m_priority", 1` are
        /// passed to the quest itself, not to the task.
        /// </summary>
        private PlayerQuest Demolition(string name, Health target, params object[] fields) =>
            Quest<PlayerQuestConditions>(Add<TaskDestroy>(QuestObject(name), "m_data", target, "m_destroy", Asset<TaskDescription>()), fields);

        /// <summary>
        /// A mining task asking for one stack of ore, in a one-item list. `noDeposits` is the
        /// description the mining test later expects to find on the quest's action.
        /// </summary>
        private TaskMine Mine(string name, InventoryItem ore, TaskDescription noDeposits) =>
            Add<TaskMine>(QuestObject(name), "m_data", new List<InventoryItem> { ore }, "m_noDepositsOrDrillshipAction", noDeposits);

        /// <summary>
        /// `Transform.Find` with a plain name looks only at direct children, and a missing child
        /// makes `GetComponent` throw a `NullReferenceException`. So each part must sit directly
        /// under the screen.
        /// </summary>
        private static T Part<T>(Component screen, string name) => screen.transform.Find(name).GetComponent<T>();

        [Fact]
        public void AQuestTakenAtTheGiverAdvancesAsItsTargetIsDamagedAndRewardsItsCompletion()
        {
            var target = Target();
            var runtime = StartQuests(Demolition("Demolition", target)).Quests[0];
            var giver = Screen<QuestGiverUi>();
            // The giver screen picks its selected quest only after a frame has run.
            RunFrames(1);
            Assert.Same(runtime, giver.SelectedQuest);
            Assert.Equal("Demolition", Part<TextMeshProUGUI>(giver, "m_questTitle").text);
            giver.AcceptSelectedQuest();
            Damage(target, 5);
            RunFrames(1);
            Assert.True(runtime.IsActive && runtime.IsVisible);
            // Five damage gives a progress of 0.5, so the target needs ten damage in total, which
            // is what the second hit brings.
            Assert.Equal(0.5f, Action(runtime).Progress.NormalizedProgress);
            Damage(target, 5);
            RunFrames(1);
            Assert.True(runtime.IsCompleted && runtime.WasFinished && !runtime.IsSkipped);
            // One reward item for one completed quest.
            Assert.Equal(1, Backpack.GetAmount(Reward));
        }

        [Fact]
        public void AFinishedQuestIsOfferedAgainOnlyWhenRepeatableAndRewardsOnlyItsFirstCompletion()
        {
            var target = Target();
            var other = Target();
            var quests = StartQuests(Demolition("Repeatable", target), Demolition("Once", other, "m_repeatable", false)).Quests;
            // Both quests are started directly, without the giver, so that both finish in the same
            // frame.
            PlayerQuests.StartQuest(quests[0]);
            PlayerQuests.StartQuest(quests[1]);
            Damage(target, 10);
            Damage(other, 10);
            RunFrames(31); // a finished quest is looked at again within 30 frames after the one it finished in
            Assert.True(quests[0].IsAvailable && quests[0].WasFinished);
            Assert.False(quests[1].IsAvailable);
            var giver = Screen<QuestGiverUi>();
            RunFrames(1);
            // The repeatable quest is offered again, so the giver marks it as repeatable rather
            // than new.
            Assert.True(Part<Transform>(giver, "m_headerRepeatable").gameObject.activeSelf);
            Assert.False(Part<Transform>(giver, "m_headerNew").gameObject.activeSelf);
            target.Level = 1;
            giver.AcceptSelectedQuest();
            Damage(target, 10);
            RunFrames(1);
            Assert.True(quests[0].IsCompleted);
            // Two items: one from each quest's first completion. Completing the repeatable quest
            // again adds none.
            Assert.Equal(2, Backpack.GetAmount(Reward));
        }

        [Fact]
        public void AMiningQuestIsSkippedWhenItsOreIsAtHandElseAdvancesAsTheOreIsGathered()
        {
            var ore = Asset<ItemDefinition>("m_maxStack", 10);
            var gem = Asset<ItemDefinition>("m_maxStack", 10);
            var noDeposits = Asset<TaskDescription>();
            // The gem is in the backpack before the quests start, so the gem quest is completed
            // and marked skipped as soon as it starts.
            Backpack.AddBatch(gem, 1, PropertySetReader.EmptySet);
            var quests = StartQuests(Quest<PlayerQuestConditions>(Mine("Ore", new InventoryItem(ore, 3), noDeposits)),
                Quest<PlayerQuestConditions>(Mine("Gem", new InventoryItem(gem, 1), noDeposits))).Quests;
            Assert.True(quests[1].IsCompleted && quests[1].IsSkipped);
            PlayerQuests.StartQuest(quests[0]);
            Backpack.AddBatch(ore, 2, PropertySetReader.EmptySet);
            RunFrames(1);
            var action = Action(quests[0]);
            Assert.Same(noDeposits, action.TaskDescription);
            // Two of the three ore are gathered after the start, giving 2 completed steps of 3.
            Assert.Equal((2, 3), (action.Progress.CompletedStepCount, action.Progress.TotalStepCount));
            Backpack.AddBatch(ore, 1, PropertySetReader.EmptySet);
            RunFrames(1);
            // The last ore completes the quest through progress, so it is not marked skipped.
            Assert.True(quests[0].IsCompleted && !quests[0].IsSkipped);
        }

        [Fact]
        public void AQuestToGoToAFreeLandingSiteWaitsWhileEveryListedSiteHasADrillship()
        {
            // The island's normal state lasts 1000 s and its eruption state 10 s.
            var (normal, eruption) = (Asset<IslandState>("m_lengthSeconds", 1000f), Asset<IslandState>("m_lengthSeconds", 10f));
            Add<Island>(New("Island"), "m_states", new[] { normal, eruption }, "m_eruptionState", eruption, "m_normal", normal).gameObject.SetActive(true);
            // The submarine needs an interior collider so that the player's position at `z = 50`
            // can be tested against it.
            QuestSceneBinding.Instance.SubmarineInterior = Add<BoxCollider>(QuestSceneBinding.Instance.Submarine.gameObject);
            PlayerQuests.transform.position = new Vector3(0, 0, 50); // out of the submarine
            var site = Add<LandingSite>(New("Site"));
            // The only listed site holds a drillship, so no free site exists.
            site.Train = Add<Train>(New("Drillship"), "m_location", site);
            var go = QuestObject("GoToSite");
            var task = Add<TaskGoToLandingSite>(go, "m_data", new List<LandingSite> { site }, "m_preconditions", Add<TaskPreconditions>(go), "m_approachDescription", Asset<TaskDescription>());
            var quest = StartQuests(Quest<PlayerQuestConditions>(task)).Quests[0];
            PlayerQuests.StartQuest(quest);
            RunFrames(1);
            Assert.DoesNotContain(Log, line => line.Contains("NullReferenceException"));
            Assert.True(quest.IsActive && task.LastLandingSite == null);
            // While it waits, the quest stays active but picks no landing site and shows no
            // actions.
            Assert.Empty(PlayerQuests.States[0].GetActions(quest).Data);
        }

        [Fact]
        public void TheQuestLogSelectsTheFirstActiveQuestByPriorityShowsItOnTheHudAndAbandonsIt()
        {
            // "Urgent" is given priority 1 and "Later" keeps its default priority.
            var quests = StartQuests(Demolition("Later", Target()), Demolition("Urgent", Target(), "m_priority", 1)).Quests;
            PlayerQuests.StartQuest(quests[0]);
            PlayerQuests.StartQuest(quests[1]);
            // "Later" is made the visible quest first, so the switch that follows can be seen.
            PlayerQuests.SetSingleQuestVisible(quests[0]);
            var log = Screen<QuestLogUi>();
            RunFrames(1);
            // The log selects "Urgent" even though it was started second.
            Assert.Same(quests[1], log.SelectedQuest);
            log.SetQuestActive();
            Assert.True(quests[1].IsVisible && !quests[0].IsVisible);
            Assert.True(Part<Toggle>(log, "m_questVisible").isOn);
            // The selected quest is already the visible one, so its toggle is on and the button
            // that would make it visible is disabled.
            Assert.False(Part<Button>(log, "m_setVisible").interactable);
            log.AbandonSelectedQuest();
            // Thirty frames give the quest system time to process the abandoned quest.
            RunFrames(30);
            Assert.Equal(QuestState.Aborted, quests[1].State);
            // An abandoned quest is aborted but offered again, and the log then selects the
            // remaining active quest.
            Assert.True(quests[1].IsAvailable);
            Assert.Same(quests[0], log.SelectedQuest);
        }

        [Fact]
        public void AGameQuestIsNeitherOfferedNorStartedWithoutADrillshipAndALoadedActiveOneIsAborted()
        {
            // Game quest conditions need a drillship, and this scene has none.
            var quest = StartQuests(Quest<GameQuestConditions>(Add<TaskDestroy>(QuestObject("Drilling"), "m_data", Target()))).Quests[0];
            PlayerQuests.StartQuest(quest);
            RunFrames(30);
            Assert.Equal(QuestState.NotStarted, quest.State);
            Assert.False(PlayerQuests.HasAvailableQuest);
            var saved = quest.Save();
            // An active state is forced through a saved copy, as a loaded game would bring it. The
            // next frame then aborts it.
            saved.State = QuestState.Active;
            quest.Load(saved);
            RunFrames(1);
            Assert.Equal(QuestState.Aborted, quest.State);
        }

        [Fact]
        public void AnEventQuestRunsWithoutBeingOfferedAndTheLogListsItApartFromQuests()
        {
            // The scene binding is given task preconditions, and an active lava source is added
            // for the event quest to look at.
            QuestSceneBinding.Instance.Preconditions = Add<TaskPreconditions>(QuestSceneBinding.Instance.gameObject);
            var lava = Add<LavaSource>(New("Lava"));
            lava.gameObject.SetActive(true);
            var lookAround = Asset<TaskDescription>();
            var quest = StartQuests(Add<E10_LookForQuest>(QuestObject("LookForQuest"), "m_lookAroundTask", lookAround, "m_description", Asset<QuestDescription>())).Quests[0];
            // The event quest becomes active as soon as it is handed over, without the player
            // starting it. It is never listed as available.
            Assert.True(quest.IsActive && !quest.IsAvailable);
            Assert.Same(lookAround, Action(quest).TaskDescription);
            var log = Screen<QuestLogUi>();
            RunFrames(1);
            Assert.Same(quest, log.SelectedQuest);
            Assert.True(Part<Transform>(log, "m_eventPanel").gameObject.activeSelf);
            // The log shows event quests on their own panel, and there they cannot be abandoned.
            Assert.False(Part<Button>(log, "m_abandonButton").interactable);
            // Turning the lava source off is what completes the look-around task.
            lava.SetSourceActive(false);
            RunFrames(1);
            Assert.True(quest.IsCompleted);
        }

        [Fact]
        public void QuestStatesAreSavedWithTheSceneAndLoadedBack()
        {
            var manager = StartQuests(Demolition("Saved", Target()));
            var quest = manager.Quests[0];
            PlayerQuests.StartQuest(quest);
            // The manager's object is saved under the key "quests", then the quest is aborted, so
            // that loading the data has to bring the active state back.
            var data = manager.gameObject.Save("quests");
            PlayerQuests.AbortQuest(quest);
            Assert.False(quest.IsActive);
            manager.gameObject.Load(data);
            Assert.True(quest.IsActive);
            // Loading also puts the quest back in the manager's list of active quests.
            Assert.Contains(quest, manager.ActiveQuests);
        }
    }
}
