/*
 * A base class for quest tests. The constructor starts a host without an automatic player, builds
 * the quest scene binding with its submarine and reachability, and wires up a player for the
 * host's first connection. Its PlayerQuestManager reads a one-element context array that holds a
 * QuestPlayerBinding. Tests make quest objects with QuestObject, add a task, turn them into player
 * quests with Quest, and spawn them last with StartQuests. Every asset made through Track is
 * destroyed in Dispose after the network shuts down.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rock.Quests;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Quests
{
    // A host with the quest scene (its binding, the fallback submarine, reachability) and a player bound to quests as the
    // game's player object is; quests are made of the game's components under one QuestManager.
    public abstract class QuestTest : SceneTest
    {
        /// <summary>
        /// A static counter, so quest objects in all tests get distinct scene ids, such as
        /// (1,0,0,…) and then (2,0,0,…).
        /// </summary>
        private static uint s_ids;
        private readonly List<Object> m_assets = new List<Object>();
        private readonly GameObject m_quests;
        protected readonly PlayerQuestManager PlayerQuests;
        protected readonly Inventory Backpack;
        protected readonly ItemDefinition Reward;

        protected QuestTest()
        {
            // m_AutoCreatePlayer false keeps StartHost from spawning a player; the one built below
            // is added by hand.
            var net = Add<NetworkManager>(New("Net"), "m_AutoCreatePlayer", false);
            net.gameObject.SetActive(true);
            net.StartHost();
            var scene = New("Scene");
            var submarine = New("Submarine", scene);
            Add<Cargo>(submarine);
            Add<QuestSceneBinding>(scene).Submarine = Add<Submarine>(submarine);
            Add<QuestReachability>(scene);
            scene.SetActive(true);

            var player = New("Player");
            player.AddComponent<NetworkIdentity>();
            var events = Add<GameObjectEvents>(player);
            var health = Add<Health>(player, "m_events", events);
            var crew = Add<TrainCrewMember>(player, "m_target", Add<Target>(player));
            var sleeper = Add<BedSleeper>(player, "m_user", Add<User>(player), "m_animator", Add<Animator>(player));
            var respawn = Add<PlayerRespawn>(player, "m_health", health, "m_sleeper", sleeper, "m_member", crew, "m_events", events,
                "m_gameInput", Add<InputComponent>(player), "m_requestRespawn", Input("Respawn"), "m_debugRevive", Input("Revive"));
            Backpack = Add<Inventory>(player, "m_capacity", 8);
            // The array is handed to PlayerQuestManager while still empty. The manager holds this
            // same array, so the binding stored in element 0 below is what it reads.
            var context = new QuestPlayerContextData[1];
            PlayerQuests = Add<PlayerQuestManager>(player, "m_contextData", context);
            context[0] = Add<QuestPlayerBinding>(player, "m_player", Add<global::Player>(player), "m_crewMember", crew, "m_inventory", Backpack, "m_respawn", respawn,
                "m_interiorBehaviour", Add<BoardedDrillship>(player, "m_zoneDetector", Add<ZoneDetector>(player)));
            player.SetActive(true);
            // Makes the player the host's own connection's player, as player controller 0.
            NetworkServer.AddPlayerForConnection(NetworkServer.connections[0], player, 0);

            m_quests = New("Quests");
            m_quests.AddComponent<NetworkIdentity>();
            // The reward item stacks up to 10.
            Reward = Asset<ItemDefinition>("m_maxStack", 10);
        }

        private InputActionReference Input(string name) => Track(InputActionReference.Create(new InputAction(name)));

        private T Track<T>(T asset) where T : Object
        {
            m_assets.Add(asset);
            return asset;
        }

        /// <summary>
        /// Fields are given as name/value pairs and set on a new tracked instance.
        /// </summary>
        protected T Asset<T>(params object[] fields) where T : ScriptableObject => Set(Track(ScriptableObject.CreateInstance<T>()), fields);

        // The object of a quest, with its scene id and events; its task is added to it before the quest.
        protected GameObject QuestObject(string name)
        {
            var go = New(name, m_quests);
            // Each object gets a new id from s_ids, with the last part always the same.
            Add<SceneObjectIdentifier>(go, "m_id", new GUID(++s_ids, 0, 0, 0x7e57));
            Add<GameObjectEvents>(go);
            return go;
        }

        // A player quest of the task's object, rewarding one reward item to the player on its first completion.
        protected PlayerQuest Quest<TConditions>(Task task, params object[] fields) where TConditions : PlayerQuestConditions
        {
            // The task's object must already carry a PlayerQuest, which GetComponent finds. The
            // object's name becomes the quest's description name.
            var go = task.gameObject;
            var conditions = Add<TConditions>(go);
            var quest = Set(go.GetComponent<PlayerQuest>(), "m_mainTask", task, "m_conditions", conditions, "m_description", Asset<QuestDescription>("m_name", (LocalizedString)go.name));
            Set(quest, fields);
            // Delivers one Reward item to the player through RewardDeliveryPlayer.
            Add<QuestReward>(go, "m_events", go.GetComponent<GameObjectEvents>(), "m_reward", new[] { new InventoryItem(Reward, 1) }, "m_delivery", Add<RewardDeliveryPlayer>(go));
            return quest;
        }

        // The scene's quest manager, spawned, after every quest had its first update.
        protected QuestManager StartQuests(params Quest[] quests)
        {
            var manager = Add<QuestManager>(m_quests, "m_quests", quests);
            m_quests.SetActive(true);
            NetworkServer.Spawn(m_quests);
            // Thirty frames after spawning, so every quest has had its first update.
            RunFrames(30);
            return manager;
        }

        protected Health Target()
        {
            var go = New("Target");
            var health = Add<Health>(go, "m_events", Add<GameObjectEvents>(go));
            go.SetActive(true);
            return health;
        }

        /// <summary>
        /// Raises a DamageEvent of the given amount on the health's object, of unknown type,
        /// pointing down, with no source.
        /// </summary>
        protected static void Damage(Health health, float damage) => health.gameObject.Raise(new DamageEvent(damage, DamageType.Unknown, Vector3.zero, Vector3.down, null, null));

        // The one action that the quest's tasks give the player now.
        protected TaskActionData Action(QuestRuntime quest)
        {
            // Reads the actions for the first player context and fails unless there is exactly
            // one.
            var actions = PlayerQuests.States[0].GetActions(quest).Data;
            Assert.Equal(1, actions.Length);
            return actions[0];
        }

        // A quest screen: each object it refers to is made under it (a toggle as a list item template with its label and icon).
        protected T Screen<T>() where T : Component
        {
            var go = New(typeof(T).Name);
            Add<UiScreen>(go);
            var ui = Add<T>(go);
            // Only the non-public instance fields declared on T itself are filled.
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.FieldType == typeof(GameObject))
                    field.SetValue(ui, New(field.Name, go));
                else if (typeof(Component).IsAssignableFrom(field.FieldType) && field.GetValue(ui) == null)
                {
                    var child = New(field.Name, go);
                    var component = child.AddComponent(field.FieldType);
                    // A UiVideoPlayer's m_player field gets a VideoPlayer on the same child.
                    if (component is UiVideoPlayer)
                        Set(component, "m_player", child.AddComponent<UnityEngine.Video.VideoPlayer>());
                    if (component is Toggle toggle)
                    {
                        New("Label", child).AddComponent<TextMeshProUGUI>();
                        New("Icon", child).AddComponent<Image>();
                        // Each toggle gets its own group on its own object.
                        toggle.group = child.AddComponent<ToggleGroup>();
                    }
                    field.SetValue(ui, component);
                }
            }
            go.SetActive(true);
            return ui;
        }

        public override void Dispose()
        {
            // Shuts the network down before base disposal. The tracked assets are destroyed last.
            NetworkManager.Shutdown();
            base.Dispose();
            foreach (var asset in m_assets)
                Object.DestroyImmediate(asset);
        }
    }
}
