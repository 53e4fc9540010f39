/*
 * Gameplay tests for combat damage, enemy AI behaviour trees, usable tools and stations, helper
 * drones and target detection. ServerTest opens a network server for each test and shuts it down
 * after scene teardown; its Body helper builds a damageable object with a collider, a team and
 * optional damage-type filters. Each test assembles components with private fields set by name,
 * activates the objects, drives them directly, and checks hit points, states, logs or positions.
 * Private engine callbacks such as trigger messages are invoked by reflection instead of waiting
 * for physics. RunFrames advances time where a behaviour needs updates.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using Xunit;

namespace Dorvoria.Tests.Characters
{
    // A host's server runs for the test; bodies with health, team and a collider.
    public abstract class ServerTest : SceneTest
    {
        /// <summary>
        /// Listens on port 0, so the operating system picks a free port and parallel or repeated
        /// runs do not collide.
        /// </summary>
        protected ServerTest() => NetworkServer.Listen(0);

        /// <summary>
        /// The scene is torn down before the server shuts down, so objects spawned on it are
        /// destroyed while the server still exists.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            NetworkServer.Shutdown();
        }

        /// <summary>
        /// The filter arguments are name/value pairs for a DamageTypeModifier. With none given, the
        /// Health gets an empty filter array rather than a modifier with default fields. The box
        /// collider is what area and trigger damage find, and the object is activated only after
        /// Health is configured.
        /// </summary>
        protected Health Body(string name, Vector3 position, int maxHp, TeamId team = TeamId.Player, params object[] filter)
        {
            var go = New(name);
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Team>().SetTeam(team);
            var filters = filter.Length > 0 ? new HealthFilter[] { Add<DamageTypeModifier>(go, filter) } : new HealthFilter[0];
            var health = Add<Health>(go, "m_maxHp", maxHp, "m_events", go.AddComponent<GameObjectEvents>(), "m_filters", filters);
            go.SetActive(true);
            return health;
        }

        /// <summary>
        /// The object is activated before NetworkServer.Spawn so that its components are enabled
        /// when the server spawns it.
        /// </summary>
        protected GameObject Spawned(GameObject go)
        {
            go.SetActive(true);
            NetworkServer.Spawn(go);
            return go;
        }
    }

    // Weapons hitting health by damage type and team, deaths and kills.
    [Collection("Engine")]
    public class CombatTests : ServerTest
    {
        [Fact]
        public void AnExplosionHurtsByDistanceSparesTheImmuneAndKills()
        {
            var near = Body("near", new Vector3(1.5f, 0, 0), 100);
            var far = Body("far", new Vector3(0, 0, 3.5f), 100);
            var weak = Body("weak", new Vector3(-1.5f, 0, 0), 10);
            // The immune body's modifier multiplies explosive damage by 0, so it must come out
            // undamaged while standing as close as near.
            var immune = Body("immune", new Vector3(0, 0, -1.5f), 100, TeamId.Player, "m_damageType", DamageType.Explosive, "m_damageMultiplier", 0f);
            var kills = new List<KillEvent>();
            EventHandler<KillEvent> onKill = kills.Add;
            Health.KillEvent.Subscribe(onKill);
            try
            {
                // Damage 40 scaled by distance: the expected fractions 1/4 and 3/4 give 40 × 0.875
                // = 35 taken by near (65 left) and 40 × 0.625 = 25 taken by far (75 left). The
                // weak body, with 10 HP at the same range as near, dies.
                WeaponHitExplosion.DealExplosionDamage(Vector3.zero, Vector3.down, 4, 0.5f, null, null, null,
                    new HitStats { Damage = 40, DamageType = DamageType.Explosive }, default);
            }
            finally { Health.KillEvent.Unsubscribe(onKill); }
            Assert.Equal(100 - 40 * Mathf.Lerp(1, 0.5f, 1f / 4), near.CurrentHP, 3);
            Assert.Equal(100 - 40 * Mathf.Lerp(1, 0.5f, 3f / 4), far.CurrentHP, 3);
            Assert.True(weak.IsDead);
            // Exactly one kill event is expected, and it is for the weak body. The subscription is
            // removed in finally so later tests do not add to this list.
            Assert.Equal(weak, Assert.Single(kills).KilledHealth);
            Assert.False(immune.IsDamaged);
        }

        [Fact]
        public void AnAreaOfEffectHurtsABodyOfSeveralCollidersOnce()
        {
            // The body has two colliders, its own box and the arm's. Area damage of 10 must leave
            // 90, not 80, so each Health is hit once however many of its colliders overlap.
            var body = Body("body", new Vector3(1, 0, 0), 100);
            New("arm", body.gameObject).AddComponent<BoxCollider>();
            var handler = Add<AreaOfEffectHandler>(New("shell"), "m_areaDamage", 10f, "m_damageType", DamageType.Explosive);
            var hit = new HitData { Position = Vector3.zero, Normal = Vector3.up };
            handler.Handle(ref hit);
            Assert.Equal(90, body.CurrentHP, 3);
        }

        [Fact]
        public void TheKillLogStillLogsKillsAfterItWasDisabledAndEnabledAgain()
        {
            // Entries expire after 0.1 seconds. The frames run between kills let earlier entries
            // age.
            var log = Add<EnemyKillLog>(New("kill log"), "m_logDurationSeconds", 0.1f);
            log.gameObject.SetActive(true);
            // Each kill makes a fresh 10 HP cog and deals 50 melee damage to it, so the cog dies
            // on the first hit.
            void Kill()
            {
                var cog = New("cog");
                cog.AddComponent<Team>().SetTeam(TeamId.Cog);
                Add<Health>(cog, "m_maxHp", 10, "m_events", cog.AddComponent<GameObjectEvents>(), "m_target", cog.AddComponent<Target>());
                cog.SetActive(true);
                cog.Raise(new DamageEvent(50, DamageType.Melee, Vector3.zero, Vector3.up, null));
            }
            Kill();
            RunFrames(3);
            Kill();
            Kill();
            RunFrames(4);
            Kill(); // the first kill is outdated but still kept
            log.enabled = false;
            log.enabled = true;
            Kill();
            // Only the kill made after the log was re-enabled is expected. Toggling the log drops
            // the older entries, while logging itself keeps working.
            Assert.Equal(1, log.AsSpan(0, int.MaxValue).Length);
        }

        [Fact]
        public void ADamageTriggerKillsItsEnemiesButNotItsFriendsNorWhatItIgnores()
        {
            var trigger = Add<DamageTrigger>(New("lava"));
            (trigger.Team = trigger.gameObject.AddComponent<Team>()).SetTeam(TeamId.Cog);
            var player = Body("player", Vector3.zero, 100);
            var cog = Body("cog", Vector3.zero, 100, TeamId.Cog);
            var ignored = Body("ignored", Vector3.zero, 100);
            trigger.IgnoreRoot = ignored.transform;
            DamageType? death = null;
            player.Events.Subscribe<DeathEvent>(e => death = e.DamageType);
            // OnTriggerEnter is private and no physics step runs, so it is called by reflection
            // with each body's collider.
            var enter = typeof(DamageTrigger).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var victim in new[] { player, cog, ignored })
                enter.Invoke(trigger, new object[] { victim.GetComponent<Collider>() });
            Assert.True(player.IsDead);
            // The player's death event carries the trigger's damage type, which the test expects
            // to be Explosive.
            Assert.Equal(DamageType.Explosive, death);
            Assert.False(cog.IsDamaged);
            Assert.False(ignored.IsDamaged);
        }

        [Fact]
        public void ABodyOfSeveralCollidersBurnsInADamageZoneUntilItsLastColliderLeaves()
        {
            var body = Body("body", Vector3.zero, 100);
            var (torso, arm) = (body.GetComponent<Collider>(), New("arm", body.gameObject).AddComponent<BoxCollider>());
            var zone = Add<DamageZone>(New("lava"), "m_damagePerSecond", 10f);
            zone.gameObject.SetActive(true);
            // Calls the zone's private trigger messages directly, so entering and leaving happen
            // exactly when the test says.
            void Call(string message, Collider other) => typeof(DamageZone).GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(zone, new object[] { other });
            Call("OnTriggerEnter", torso);
            Call("OnTriggerEnter", arm);
            // With the arm gone but the torso still inside, the body must keep taking damage over
            // the next frames.
            Call("OnTriggerExit", arm);
            RunFrames(2);
            var hp = body.CurrentHP;
            Assert.True(hp < 100);
            Call("OnTriggerExit", torso);
            RunFrames(2);
            // Once the torso, its last collider, has left, HP must not change across further
            // frames.
            Assert.Equal(hp, body.CurrentHP);
        }

        [Fact]
        public void TheDeadTakeNoDamageUntilTheyRespawn()
        {
            var health = Body("player", Vector3.zero, 100);
            var deaths = 0;
            health.Events.Subscribe<DeathEvent>(_ => deaths++);
            DamageEvent Hit(float damage) => new DamageEvent(damage, DamageType.Melee, Vector3.zero, Vector3.up, null);
            // 150 damage on 100 HP kills. The following 10 must not raise a second death event.
            health.gameObject.Raise(Hit(150));
            health.gameObject.Raise(Hit(10));
            Assert.Equal(1, deaths);
            health.gameObject.Raise(new RespawnEvent(null));
            health.gameObject.Raise(Hit(10));
            // The respawn restores full health, so one 10-point hit leaves exactly 90.
            Assert.Equal(90, health.CurrentHP, 3);
        }
    }

    // Enemy brains: behaviour trees of the game's nodes run by AiThread, their parameters bound to brain variables.
    [Collection("Engine")]
    public class AiTests : SceneTest
    {
        /// <summary>
        /// A condition node picks between a node that sets an object active with a 1-second wait
        /// below it, and an empty node. Alarmed is storage slot 0 and Light is slot 1. The bindings
        /// name the condition's Condition parameter and the show node's Object parameter. The
        /// Vector2 array has one entry for each of the four listed nodes.
        /// </summary>
        static AiGraphAsset Graph()
        {
            var show = new SetObjectActiveNode { Child = new AiNodeWait { WaitTime = 1 } };
            var decide = new AiNodeCondition { True = show, False = new AiNodeEmpty() };
            var graph = ScriptableObject.CreateInstance<AiGraphAsset>();
            graph.SetData(decide, new[] { decide, show, show.Child, decide.False },
                new[] { new AiStorageDefinition { Name = "Alarmed", ParameterCount = 1 }, new AiStorageDefinition { Name = "Light", ParameterOffset = 1, ParameterCount = 1 } },
                new[] { new AiParameterBinding { Node = decide, ParameterId = "Condition" }, new AiParameterBinding { Node = show, ParameterId = "Object" } },
                new Vector2[4]);
            return graph;
        }

        GameObject Brain(AiGraphAsset graph, bool alarmed, GameObject light)
        {
            var go = New("cog");
            // Wraps a value in a brain parameter whose Id matches a storage definition name, so
            // each brain supplies its own Alarmed flag and Light object to the shared graph.
            BrainComponent.Parameter P(string id, object value) => new BrainComponent.Parameter { Id = id, Value = new Value { Object = value } };
            Add<BrainComponent>(go, "m_brain", graph, "m_parameters", new[] { P("Alarmed", alarmed), P("Light", light) }, "m_debug", go.AddComponent<AiBrainDebug>());
            go.SetActive(true);
            return go;
        }

        [Fact]
        public void EachBrainDecidesFromItsOwnParametersAndStopsItsNodesWhenDisabled()
        {
            var graph = Graph();
            var (alarm, calm) = (New("alarm light"), New("calm light"));
            var alarmed = Brain(graph, true, alarm);
            Brain(graph, false, calm);
            RunFrames(2);
            // Both brains run the same graph asset: the alarmed brain lights its own object and
            // the calm one leaves its object off.
            Assert.True(alarm.activeSelf);
            Assert.False(calm.activeSelf);
            alarmed.SetActive(false);
            // Deactivating the alarmed brain turns its light off again at once, which shows the
            // node's effect is undone when the brain's nodes stop.
            Assert.False(alarm.activeSelf);
            // The graph is a ScriptableObject made at runtime, so the test destroys it itself.
            Object.DestroyImmediate(graph);
        }

        [Fact]
        public void AnAgentSpawnedOnTheNavMeshStaysWhereItIs()
        {
            var go = New("cog");
            go.transform.position = new Vector3(3, 1, 4);
            var agent = Add<UnityEngine.AI.NavMeshAgent>(go);
            var spawn = Add<SpawnBehaviour>(go, "m_health", Add<Health>(go, "m_maxHp", 10, "m_events", go.AddComponent<GameObjectEvents>()),
                "m_agent", agent, "m_animators", new Animator[0], "m_active", new Behaviour[0]);
            go.SetActive(true);
            // After the spawn call and 30 frames, the agent placed at (3,1,4) must not have moved.
            spawn.OnSpawned(null);
            RunFrames(30);
            Assert.Equal(new Vector3(3, 1, 4), go.transform.position);
        }

        static AiNode Say(string message) => new AiNodeLog { Message = message };
        static AiNode Result(AiResultKind kind) => new AiNodeEmpty { Result = kind };

        /// <summary>
        /// Starts a thread on the root and then ticks it at most frames times, one frame each,
        /// stopping early once its stack is empty. With frames 0 only Start runs.
        /// </summary>
        static AiThread Run(AiNode root, int frames = 0)
        {
            var thread = new AiThread();
            thread.Start("test", root, "context");
            for (int i = 0; i < frames && thread.StackSize > 0; i++)
            {
                RunFrames(1);
                thread.TickNodes();
            }
            return thread;
        }

        [Fact]
        public void SequencesStopAtAFailureSelectorsAtASuccessAndDecoratorsTurnResults()
        {
            // The first sequence logs a and fails before never. The decorator turns the second
            // sequence's failure into success, so the selector succeeds there and its third child
            // never runs.
            var root = new AiNodeSelector { Children = new[] {
                new AiNodeSequence { Children = new[] { Say("a"), Result(AiResultKind.Failure), Say("never") } },
                new AiNodeDecorator(new AiNodeSequence { Children = new[] { Say("b"), Result(AiResultKind.Failure) } }, AiResultKind.Failure, AiResultKind.Success),
                Say("never") } };
            Assert.Equal(AiResultKind.Success, Run(root).Status);
            // The filter keeps single-letter log lines and never, so any line from a node that
            // should not run would appear.
            Assert.Equal(new[] { "a", "b" }, Log.Where(line => line.Length == 1 || line == "never"));
        }

        [Fact]
        public void ATimeoutFailsAChildThatRunsTooLongAndAForkEndsWithItsThreads()
        {
            // The wait has no time set, so only the 0.2 timeout can end it within 30 frames, and
            // it ends as a failure.
            var timeout = Run(new AiNodeTimeout { Timeout = 0.2f, Child = new AiNodeWait() }, 30);
            Assert.Equal(AiResultKind.Failure, timeout.Status);
            var fork = Run(new AiNodeFork { OnThreadSuccess = AiResultKind.Success, ThreadRoots = new AiNode[] { new AiNodeWait { WaitTime = 0.2f } } });
            // Starting the fork already creates its one child thread; ticking until done leaves no
            // children.
            Assert.Single(fork.Children);
            for (int i = 0; i < 30 && fork.StackSize > 0; i++) { RunFrames(1); fork.TickNodes(); }
            Assert.Equal(AiResultKind.Success, fork.Status);
            Assert.Empty(fork.Children);
        }

        [Fact]
        public void AForkWhoseLastThreadSucceedsFirstStopsTheOtherThreadsInTheSameTick()
        {
            // Two waits, 5 and 0.2 seconds. Within 30 frames only the short one can finish, yet
            // the fork is expected to succeed with both threads gone.
            var fork = Run(new AiNodeFork { OnThreadSuccess = AiResultKind.Success, ThreadRoots = new AiNode[] { new AiNodeWait { WaitTime = 5f }, new AiNodeWait { WaitTime = 0.2f } } });
            Assert.Equal(2, fork.Children.Count);
            for (int i = 0; i < 30; i++) { RunFrames(1); fork.TickNodes(); }
            Assert.Equal(AiResultKind.Success, fork.Status);
            Assert.Empty(fork.Children);
        }

        [Fact]
        public void LookingAroundTurnsTheObjectOnlyAroundItsLocalY()
        {
            var head = New("head", New("spider")).transform;
            // The parent is yawed 90° and the head tilted (30,0,20) locally. A correct look-around
            // must ignore both and change only local Y.
            head.parent.eulerAngles = new Vector3(0, 90, 0);
            head.localEulerAngles = new Vector3(30, 0, 20);
            // The rotation curve is a constant 45 over 0 to 0.1 seconds, so the head should end at
            // local Euler (30,45,20), within half a degree.
            var thread = Run(new LookAroundNode { RotatingObject = head, Rotation = AnimationCurve.Constant(0f, 0.1f, 45f) }, 30);
            Assert.Equal(AiResultKind.Success, thread.Status);
            Assert.True(Quaternion.Angle(Quaternion.Euler(30, 45, 20), head.localRotation) < 0.5f);
        }

        [Fact]
        public void ANodeThatRestartsItsChildForeverIsStopped()
        {
            // The child always fails and the fork asks to restart it each time. The thread must
            // still end as a failure with an empty stack and log the loop warning.
            var thread = Run(new AiNodeFork { OnChildFailure = AiResultKind.RestartChild, Child = Result(AiResultKind.Failure) });
            Assert.Equal(AiResultKind.Failure, thread.Status);
            Assert.Equal(0, thread.StackSize);
            Assert.Contains(Log, line => line.StartsWith("Possible infinite loop in AiThread 'test'"));
        }

        [Fact]
        public void AResetBrainVariableLetsGoOfItsStorage()
        {
            var node = new RandomNode { Minimum = 2, Maximum = 3 };
            Assert.True(node.GetVariables().TryGet("Output", out var output));
            // Points the Output variable at storage 0, the Roll definition built next, so running
            // the node writes its roll there.
            output.StorageId = 0;
            var storage = AiGraphStorageBuilder.Build(new AiNode[] { node }, new[] { new AiStorageDefinition { Name = "Roll" } }, new AiParameterBinding[0]);
            Run(node);
            // The rolled value must fall within the node's range of 2 to 3.
            Assert.InRange((float)storage[0].BoxedValue, 2f, 3f);
            output.Reset();
            // After Reset the variable no longer refers to any storage.
            Assert.Null(((IAiVariable)node.Output).Storage);
        }
    }

    // The player's tools, and the use actions of usable objects (UseActionList) as the player's use handler calls them.
    [Collection("Engine")]
    public class UseTests : ServerTest
    {
        ToolItemDefinition ToolItem(string name)
        {
            var prefab = New(name);
            prefab.AddComponent<NetworkIdentity>();
            var item = ScriptableObject.CreateInstance<ToolItemDefinition>();
            item.name = name;
            // The item's private prefab field is set to the Tool on the new object, and that
            // Tool's item field points back to the item, so each refers to the other.
            typeof(ToolItemDefinition).GetField("m_prefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, Add<Tool>(prefab, "m_item", item));
            return item;
        }

        [Fact]
        public void APlayerTakesInHandOnlyTheToolsHeHas()
        {
            var (wrench, drill) = (ToolItem("wrench"), ToolItem("drill"));
            var player = New("player");
            player.AddComponent<NetworkIdentity>();
            var pivot = New("hands", player);
            var inventory = Add<Inventory>(player, "m_capacity", 4);
            // Only the wrench is a default tool. The drill becomes available only once the
            // inventory holds it.
            var tools = Add<Tools>(player, "m_inventory", inventory, "m_attachPivot", pivot, "m_aimOrigin", pivot.transform, "m_defaultTools", new[] { wrench });
            Spawned(player);
            tools.ActivateTool(wrench);
            var held = tools.ActiveTool;
            Assert.Same(wrench, held.Item);
            Assert.True(held.isActiveAndEnabled && held.isServer);
            Assert.Same(pivot.transform, held.transform.parent);
            // Asking for a tool the player lacks empties the hand and deactivates the held wrench.
            // The active item reads null only after one more frame.
            tools.ActivateTool(drill);
            Assert.Null(tools.ActiveTool);
            Assert.False(held.gameObject.activeSelf);
            RunFrames(1);
            Assert.Null(tools.ActiveToolItem);
            inventory.Add(drill, PropertySetReader.EmptySet, 1);
            tools.ActivateTool(drill);
            Assert.Same(drill, tools.ActiveTool.Item);
            // Both items are ScriptableObjects made at runtime, so the test destroys them.
            Object.DestroyImmediate(wrench);
            Object.DestroyImmediate(drill);
        }

        (IUseComponent, ChargeDevice) HealingStation(float charge)
        {
            var go = New("healing station");
            go.AddComponent<NetworkIdentity>();
            var charger = Add<ChargeDevice>(go, "m_chargeAdded", new UnityEvent());
            var station = Add<HealingDevice>(go, "m_chargeDevice", charger, "m_percentageRefill", 0.25f);
            Spawned(go);
            // The charge is set after spawning. A charge of 1 leaves 3 charges after one quarter
            // refill, so a full charge holds four refills.
            charger.ChargeLevel = charge;
            return (station, charger);
        }

        [Fact]
        public void AHurtPlayerHealsAtAStationForACharge()
        {
            var (station, charger) = HealingStation(1);
            var player = Body("player", new Vector3(2, 0, 0), 100);
            player.Level = 0.5f;
            Assert.Equal(UseState.Usable, station.GetState(player.gameObject));
            station.Use(player.gameObject);
            // One use refills 0.25 of the health level, from 0.5 to 0.75, and spends one charge.
            Assert.Equal(0.75f, player.Level, 3);
            Assert.Equal(3, charger.ChargeCount);
            var copied = new UseActionList<HealingDevice>();
            ((UseActionList<HealingDeviceBase>)typeof(HealingDeviceBase).GetField("m_actions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).CopyTo(copied);
            Assert.True(copied[0].Use((HealingDevice)station, 0, player.gameObject));
            Assert.Equal(1f, player.Level, 3);
            Assert.Equal(2, charger.ChargeCount);
        }

        [Fact]
        public void ARefillIsRefusedFromAfarAtFullHealthAndWithoutCharge()
        {
            // A charge of 0.25 is exactly one refill.
            var (station, charger) = HealingStation(0.25f);
            var far = Body("far", new Vector3(20, 0, 0), 100);
            var healthy = Body("healthy", Vector3.zero, 100);
            var hurt = Body("hurt", Vector3.zero, 100);
            far.Level = hurt.Level = 0.5f;
            // Twenty units away the station is Disabled. At full health it is Inaccessible, and
            // neither refused use spends the one charge.
            Assert.Equal(UseState.Disabled, station.GetState(far.gameObject));
            Assert.Equal(UseState.Inaccessible, station.GetState(healthy.gameObject));
            station.Use(far.gameObject);
            station.Use(healthy.gameObject);
            Assert.Equal(1, charger.ChargeCount);
            station.Use(hurt.gameObject);
            // The second use finds no charge left: the level stays 0.75 and the station becomes
            // Inaccessible to this player too.
            station.Use(hurt.gameObject);
            Assert.Equal(0.75f, hurt.Level, 3);
            Assert.Equal(UseState.Inaccessible, station.GetState(hurt.gameObject));
        }

        [Fact]
        public void AButtonUsesTheActionItNamesOnAnotherObjectAndAClientOnlyForItsPlayer()
        {
            NetworkUseAnimation Door(bool spawned)
            {
                var door = New("door");
                door.AddComponent<NetworkIdentity>();
                var clip = new AnimationClip();
                var animation = Add<NetworkUseAnimation>(door, "m_animator", door.AddComponent<Animator>(), "m_enableClip", clip, "m_disableClip", clip);
                // An unspawned door is only activated, to test a use that happens without the
                // server having spawned the object.
                if (spawned) Spawned(door); else door.SetActive(true);
                return animation;
            }
            var toggle = Door(true);
            var users = new List<GameObject>();
            var pressed = new GameObjectEvent();
            pressed.AddListener(users.Add);
            // Each button points at the spawned door with a named action, and its local use event
            // adds the user to the users list.
            ProxyUseComponent Button(string action) => Add<ProxyUseComponent>(New("button"), "m_action", new UseActionReference { Target = toggle, ActionName = action },
                "m_localUseEvent", pressed, "m_rpcEvent", new UnityEvent());
            var player = New("player");
            var button = Button("Use");
            Assert.Equal(UseState.Usable, button.GetState(player));
            button.Use(player);
            Assert.True(toggle.TargetState);
            Assert.Equal(new[] { player }, users);
            var broken = Button("Open");
            // Open is not an action the door offers, so the button reports Disabled, and using it
            // changes neither the door nor the users list.
            Assert.Equal(UseState.Disabled, broken.GetState(player));
            broken.Use(player);
            Assert.True(toggle.TargetState);
            Assert.Single(users);
            var unspawned = Door(false);
            Assert.False(unspawned.Actions.Use("Use", player));
            Assert.False(unspawned.TargetState);
            // On the unspawned door, using with a plain player object is refused and logged
            // instead of toggling.
            Assert.Contains(Log, line => line.StartsWith("Client called use on 'door' with other object than Player.Local"));
        }
    }

    // Helper drones: a drone bay of the drillship sends its drone out to work and takes it back.
    [Collection("Engine")]
    public class HelperDroneTests : ServerTest
    {
        [Fact]
        public void AHelperDroneFliesOutWorksAndComesBackIntoItsModule()
        {
            var ship = New("ship");
            ship.AddComponent<Submarine>();
            ship.AddComponent<Team>().SetTeam(TeamId.Player);
            var bay = New("drone bay", ship);
            bay.AddComponent<NetworkIdentity>();
            var (clip, animator, pivot) = (new AnimationClip(), bay.AddComponent<Animator>(), New("pivot", bay).transform);
            var hatch = Add<ToggleAnimation>(bay, "m_animator", animator, "m_enableClip", clip, "m_disableClip", clip, "m_notifications", bay.AddComponent<PlayableNotifications>());
            // The bay's packable module, its hatch animation, its target and the pivot are the
            // parts the drone leaves from and returns to.
            var module = Add<HelperDroneModule>(bay, "m_module", Add<PackableModule>(bay, "m_animator", animator, "m_close", clip, "m_open", clip, "m_standby", clip, "m_run", clip, "m_deployState", true),
                "m_animation", hatch, "m_target", Add<Target>(bay), "m_pivot", pivot);
            Spawned(ship);
            var go = New("drone");
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<Team>();
            var drone = Add<HelperDrone>(go, "m_target", Add<Target>(go), "m_animator", go.AddComponent<Animator>(), "m_visible", New("body", go),
                "m_travelTime", 0.2f, "m_surfaceDuration", 0.1f, "m_undergroundDuration", 0.1f);
            Spawned(go);
            var states = new List<HelperDroneState>();
            drone.StateChanged += () => states.Add(drone.CurrentState);
            module.SetDrone(drone);
            // Setting the drone on the module must give it the ship's Player team.
            Assert.Equal(TeamId.Player, drone.Target.Team.TeamId);
            drone.Deploy(new VerticalPlacement(new Vector3(30, 0, 0), 0f));
            hatch.SetState(true);
            // 30 frames cover the 0.2 travel plus the 0.1 surface and underground phases, so the
            // drone is expected at its destination.
            RunFrames(30);
            Assert.Equal(new Vector3(30, 0, 0), go.transform.position);
            drone.Return();
            RunFrames(30);
            hatch.SetState(false);
            // After returning, the drone is parented under the bay's pivot.
            Assert.Same(pivot, go.transform.parent);
            // Every state change is recorded, so this list also checks their order: out through
            // Traveling to Working, and back through Traveling and Loading to Ready.
            Assert.Equal(new[] { HelperDroneState.Ready, HelperDroneState.Deploying, HelperDroneState.Traveling, HelperDroneState.GoingSurface, HelperDroneState.Working,
                HelperDroneState.GoingUnderground, HelperDroneState.Traveling, HelperDroneState.Loading, HelperDroneState.Ready }, states);
        }

        [Fact]
        public void TheDestinationMarkerOfADroneShowsWhileItTravelsAndNotOnceItWorks()
        {
            var go = New("drone");
            go.AddComponent<NetworkIdentity>();
            var team = go.AddComponent<Team>();
            team.SetTeam(TeamId.Player);
            var drone = Add<HelperDrone>(go, "m_target", Add<Target>(go), "m_animator", go.AddComponent<Animator>(), "m_visible", New("body", go));
            var marker = Add<DroneMarkerBehaviour>(New("marker", go), "m_drone", drone);
            Add<DroneHologramSpawner>(go, "m_drone", drone, "m_team", team, "m_marker", marker);
            Spawned(go);
            drone.Deploy(new VerticalPlacement(new Vector3(30, 0, 0), 0f));

            // ForceState sets the state without running time, so the marker can be checked at each
            // state.
            drone.ForceState(HelperDroneState.Traveling);
            Assert.True(marker.enabled);
            // While traveling, the marker is enabled and sits at the deploy point.
            Assert.Equal(new Vector3(30, 0, 0), marker.Position);
            drone.ForceState(HelperDroneState.Working);
            Assert.False(marker.enabled);
        }
    }

    // Detectors: the targets a cog's eyes find through the detection jobs, by team, view and sight.
    [Collection("Engine")]
    public class DetectorTests : SceneTest
    {
        Target Target(string name, Vector3 position, TeamId teamId)
        {
            var go = New(name);
            go.transform.position = position;
            var team = go.AddComponent<Team>();
            team.SetTeam(teamId);
            var target = Add<Target>(go, "m_team", team, "m_flags", TargetTags.Player);
            go.SetActive(true);
            return target;
        }

        /// <summary>
        /// The cog stands at the origin. Friend shares its team, behind is 20 units to the rear,
        /// and hidden lies on the line from the origin through the wall at (-5,0,5) to (-10,0,10).
        /// </summary>
        [Fact]
        public void ACogSeesTheEnemiesInItsViewOrCloseByNearestFirst()
        {
            var cog = New("cog");
            var detector = Add<CogTargetDetector>(cog, "m_transform", cog.transform);
            cog.SetActive(true);
            var ahead = Target("ahead", new Vector3(1, 0, 20), TeamId.Player);
            var felt = Target("felt", new Vector3(0, 0, -3), TeamId.Player);
            Target("friend", new Vector3(0, 0, 10), TeamId.Cog);
            Target("behind", new Vector3(0, 0, -20), TeamId.Player);
            Target("hidden", new Vector3(-10, 0, 10), TeamId.Player);
            var wall = New("wall");
            wall.transform.position = new Vector3(-5, 0, 5);
            wall.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1);
            wall.SetActive(true);
            RunFrames(3);
            // Felt, 3 units behind, must come before ahead, about 20 units in front. So closeness
            // counts behind the cog, and the list is ordered nearest first.
            Assert.Equal(new Component[] { felt, ahead }, detector.Handle.GetTargets().Select(e => e.Target));
        }

        [Fact]
        public void ATeslaHoldsItsCurrentTargetFirstUpToItsLeashRange()
        {
            // The expectations fit a range of 10, a leash of 20 for current target 7, and a
            // forward view.
            var tesla = new TeslaFilterEvaluator(10, 20, 0, 90, 0, 0, TeamRelations.GetEnemies(TeamId.Cog), currentTarget: 7);
            var eye = new DetectorTransform { Rotation = Unity.Mathematics.quaternion.identity };
            bool Sees(int id, float z, out float metric) => tesla.Evaluate(eye, new TargetTransform { Position = new Unity.Mathematics.float3(0, 0, z) },
                new TargetSettings { InstanceId = id }, out metric, out _);
            Assert.True(Sees(7, 15, out var metric));
            // The current target, at 15, is beyond the range yet still seen, and float.MinValue
            // ranks it ahead of any distance.
            Assert.Equal(float.MinValue, metric);
            Assert.False(Sees(8, 15, out _));
            Assert.True(Sees(8, 5, out metric));
            // Any other target has to be inside 10, and its metric is its distance, 5.
            Assert.Equal(5, metric);
            Assert.False(Sees(7, 25, out _));
            // Target 7 at 25 is past the leash. A target 5 behind the eye is outside the view,
            // even within range.
            Assert.False(Sees(8, -5, out _));
        }
    }
}
