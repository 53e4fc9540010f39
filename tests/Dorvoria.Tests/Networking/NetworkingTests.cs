/*
 * Tests the game's networking against a real host run in-process. HostTest starts a singleplayer
 * session the way StartMultiplayer does, and its Dispose removes the manager and the local player.
 * RemoteClient keeps every packet that is sent on its connection and hands those same packets back
 * as received data, so a NetworkClient built on that connection reads what the server sent it. The
 * tests check how RPCs and commands are routed between the host and its clients, the compact
 * serialization of input and movement, per-connection state sync with acknowledgements, and the
 * spawn messages for wagons and subparts. They also check the Steam sockets transport without
 * Steam, and LAN discovery after a disable and re-enable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Rock.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

namespace Dorvoria.Tests.Networking
{
    // A singleplayer game as StartMultiplayer starts it (a host nobody can join), stopped after the test; a remote client's
    // connection (the engine stand-in opens no socket): what is sent on it is kept, and received by a client over it.
    public abstract class HostTest : SceneTest
    {
        /// <summary>
        /// Builds a DorvoriaNetworkManager around the given prefab, or around an empty
        /// NetworkIdentity prefab, and sets MaxPlayers to 0. StartMultiplayer then creates the
        /// manager during one frame. The manager's object and the local player are switched on and
        /// the player is returned. Single() throws if start-up made no local player or more than
        /// one.
        /// </summary>
        protected GameObject StartSingleplayer(GameObject playerPrefab = null)
        {
            playerPrefab ??= Add<NetworkIdentity>(New("PlayerPrefab")).gameObject;
            var manager = Add<DorvoriaNetworkManager>(New("NetworkManager"));
            manager.playerPrefab = playerPrefab;
            MultiplayerSettings.Current.MaxPlayers = 0;
            var start = New("Start");
            Add<StartMultiplayer>(start, "m_managerPrefab", manager);
            start.SetActive(true);
            RunFrames(1);
            // The singleton is the copy that StartMultiplayer made from the prefab, not the
            // manager built above, so it is the one that has to be activated.
            NetworkManager.singleton.gameObject.SetActive(true);
            var player = ClientScene.localPlayers.Single().gameObject;
            player.SetActive(true);
            return player;
        }

        /// <summary>
        /// Reads the manager and the local player before Shutdown, so both can still be destroyed
        /// after it. Either can be null when the test never started a session.
        /// </summary>
        public override void Dispose()
        {
            var manager = NetworkManager.singleton;
            var player = ClientScene.localPlayers.FirstOrDefault()?.gameObject;
            NetworkManager.Shutdown();
            if (player != null) Object.DestroyImmediate(player);
            if (manager != null) Object.DestroyImmediate(manager.gameObject);
            base.Dispose();
        }

        /// <summary>
        /// A NetworkHost whose only connection is Connection: id 1, address "remote", already
        /// ready. Connect fails with -1, and the connect, disconnect, ping and info queries all
        /// report nothing.
        /// </summary>
        protected sealed class RemoteClient : NetworkHost
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public readonly NetworkConnection Connection = new NetworkConnection();
            public RemoteClient() { Connection.Initialize("remote", this, 1); Connection.isReady = true; }
            public override int MaxPacketSize => 1200;
            /// <summary>
            /// ToArray copies the span, so the stored packet stays valid after the caller reuses
            /// its buffer.
            /// </summary>
            public override SendResult Send(int connectionId, int channelId, ReadOnlySpan<byte> buffer) { Sent.Add(buffer.ToArray()); return SendResult.Success; }
            public override int Connect(string address, int port) => -1;
            public override void Disconnect(int connectionId, DisconnectReason reason, string debugMsg) { }
            public override void Flush(int connectionId) { }
            public override bool GetConnectionInfo(int connectionId, out string address, out int port, out int state) { address = null; port = state = 0; return false; }
            public override bool GetCurrentPing(int connectionId, out int pingMs) { pingMs = 0; return false; }
            public override bool ReceiveConnect(out int connectionId) { connectionId = 0; return false; }
            public override bool ReceiveDisconnect(out int connectionId, out int connectionEndReason) { connectionId = connectionEndReason = 0; return false; }
            /// <summary>
            /// Index of the next Sent packet to deliver. It only grows, so each packet is received
            /// exactly once, even while Sent keeps growing.
            /// </summary>
            private int m_received;
            /// <summary>
            /// Returns the packets in send order on connection 1. After three sends and two
            /// receives, the next call returns Sent[2], and the call after that returns false with
            /// a default buffer.
            /// </summary>
            public override bool ReceiveData(out int connectionId, out NetworkRawBuffer data)
            {
                bool any = m_received < Sent.Count;
                connectionId = 1;
                data = any ? new NetworkRawBuffer(Sent[m_received++], IntPtr.Zero, null) : default;
                return any;
            }
            public override string GetReasonDesc(int connectionEndReason) => "";
        }
    }

    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so these tests do not share the static
    /// network singletons at the same time.
    /// </summary>
    [Collection("Engine")]
    public class NetworkingTests : HostTest
    {
        [Fact]
        public void ASingleplayerGameIsAHostThatRunsItsPlayersCommandsInProcess()
        {
            var prefab = New("PlayerPrefab");
            Add<NetworkIdentity>(prefab);
            Add<EnabledHelpPages>(prefab);
            var pages = StartSingleplayer(prefab).GetComponent<EnabledHelpPages>();
            Assert.True(NetworkManager.IsSingleplayer);
            Assert.False(NetworkManager.IsMultiplayer);

            var events = new List<HelpPageEvent>();
            EventHandler<HelpPageEvent> onPage = e => events.Add(e);
            EnabledHelpPages.PageEvent.Subscribe(onPage);
            pages.AddPageClient(new StringSpan("drilling"));
            // The repeated client add checks duplicates: EnabledPages must still hold a single
            // entry.
            pages.AddPageClient(new StringSpan("drilling"));
            pages.AddPageServer(new StringSpan("drilling"), openHelp: EnabledHelpPages.OpenHelpMode.Always);
            EnabledHelpPages.PageEvent.Unsubscribe(onPage);
            // The server added the page once and opened it once: its RPC is for remote clients, the host's own client
            // shares the server's state and does not run it again.
            Assert.Equal(new[] { "drilling" }, pages.EnabledPages.Select(p => p.ToString()));
            // Exactly two events, in this order: the page becoming new without opening, then an
            // open of the page that is already known.
            Assert.Equal(new[] { (true, false), (false, true) }, events.Select(e => (e.NewPage, e.OpenHelp)));
        }

        [Fact]
        public void AHitConfirmationRpcRunsOnThePlayersOwnClientWithItsFlags()
        {
            var prefab = New("PlayerPrefab");
            Add<NetworkIdentity>(prefab);
            var events = Add<GameObjectEvents>(prefab);
            Add<PlayerHitEffect>(prefab, "m_events", events);
            var player = StartSingleplayer(prefab);
            var hits = new List<TargetHitEvent>();
            player.GetComponent<GameObjectEvents>().Subscribe<TargetHitEvent>(hits.Add);
            // The teammate is the target of both damage events below.
            var teammate = Add<PlayerHealth>(New("Teammate"));

            // A hit 80 units along z with 5 damage. The expected flags for it are Friendly and
            // LongRange.
            player.GetComponent<GameObjectEvents>().Raise(new DamageDealtEvent(teammate, null, new Vector3(0, 0, 80), 5f, false));
            // A zero-damage hit at the origin raises no TargetHitEvent, which is why Assert.Single
            // expects one hit.
            player.GetComponent<GameObjectEvents>().Raise(new DamageDealtEvent(teammate, null, Vector3.zero, 0f, false));
            Assert.Equal(TargetHitFlags.Friendly | TargetHitFlags.LongRange, Assert.Single(hits).Flags);
        }

        [Fact]
        public void ThePlayersLocalObjectsAreOnForTheLocalPlayerAndItsRemoteObjectsForTheOthers()
        {
            var prefab = New("PlayerPrefab");
            Add<NetworkIdentity>(prefab);
            Add<Player>(prefab);
            // Fields are set by name: Local holds the FirstPerson child and Remote holds the
            // Nameplate child. Both are made under the prefab, so each instance gets its own
            // copies.
            Add<PlayerSwitch>(prefab, "Local", new Object[] { New("FirstPerson", prefab) }, "Remote", new Object[] { New("Nameplate", prefab) });
            var local = StartSingleplayer(prefab);
            // A second instance that is never added for a connection, unlike the player that
            // StartSingleplayer returned.
            var other = Object.Instantiate(prefab);
            try
            {
                other.SetActive(true);
                // One frame lets the second instance's components run before the checks.
                RunFrames(1);
                Assert.Equal((true, false), (local.transform.Find("FirstPerson").gameObject.activeSelf, local.transform.Find("Nameplate").gameObject.activeSelf));
                Assert.Equal((false, true), (other.transform.Find("FirstPerson").gameObject.activeSelf, other.transform.Find("Nameplate").gameObject.activeSelf));
            }
            finally { Object.DestroyImmediate(other); }
        }

        [Fact]
        public void AStaticRpcRunsOnTheHostsOwnClientAndOnTheRemoteClientsWithItsArguments()
        {
            var miner = StartSingleplayer().GetComponent<NetworkIdentity>();
            var remote = new RemoteClient();
            // A client over the recording connection: whatever the server sends on
            // remote.Connection comes back to this client through RemoteClient.ReceiveData.
            var client = new NetworkClient(remote.Connection);
            var mined = new List<MiningEvent>();
            EventHandler<MiningEvent> onMined = mined.Add;
            MiningEvent.Mined += onMined;
            try
            {
                var mining = new MiningEvent { Miner = miner, Amount = 3, Location = new Vector3(1, 2, 3), Flags = MiningFlags.Player | MiningFlags.PlaySound };
                // Without a connection, the RPC reaches the host's own client at once: Mined fires
                // before any frame runs.
                mining.SendRpc();
                var local = Assert.Single(mined);
                Assert.Equal((miner, 3, new Vector3(1, 2, 3), mining.Flags), (local.Miner, local.Amount, local.Location, local.Flags));
                // Sent to the remote connection, the RPC only reaches the handler after a frame,
                // when the client polls the host and reads the recorded packet. The count goes
                // from 1 to 2.
                mining.SendRpc(remote.Connection);
                RunFrames(1);
                Assert.Equal(2, mined.Count);
                Assert.Equal((miner, 3, new Vector3(1, 2, 3), mining.Flags), (mined[1].Miner, mined[1].Amount, mined[1].Location, mined[1].Flags));
            }
            finally
            {
                MiningEvent.Mined -= onMined;
                // Stops the client from polling the recording host after the test.
                client.Shutdown();
            }
        }

        [Fact]
        public void CommandArgumentsCarryDefinitionsAndAClientMayCommandOnlyWhatItOwns()
        {
            var prefab = New("PlayerPrefab");
            Add<NetworkIdentity>(prefab);
            Add<ToolbarConfig>(prefab);
            var toolbar = StartSingleplayer(prefab).GetComponent<ToolbarConfig>();
            // The GUIDs only keep the two definitions apart. Only the pickaxe is added to
            // RuntimeAssetDatabase.
            var pickaxe = Definition.Create<ItemDefinition>(new GUID(7, 7, 7, 7));
            var unknown = Definition.Create<ItemDefinition>(new GUID(8, 8, 8, 8));
            RuntimeAssetDatabase.Add(pickaxe);
            try
            {
                // The pickaxe goes to slot 2 and then to slot 5, and slot 1 gets the unregistered
                // definition. The assertion below checks the outcome of all three commands
                // together.
                toolbar.SetSlot(2, pickaxe);
                toolbar.SetSlot(5, pickaxe);
                toolbar.SetSlot(1, unknown);
                // The item moved to its new slot; a definition the server does not know arrives as none.
                Assert.Equal(new ItemDefinition[] { null, null, null, null, null, pickaxe }, toolbar.Slots.Take(6));

                var chest = New("Chest");
                Add<NetworkIdentity>(chest);
                var shared = Add<ToolbarConfig>(chest);
                // Spawned without the local client owning it, so the client's command on it is
                // refused and the slot stays empty.
                NetworkServer.Spawn(chest);
                shared.SetSlot(0, pickaxe);
                Assert.Null(shared.Slots[0]);
                Assert.Contains(Log, line => line.Contains("refused"));
            }
            finally
            {
                // Undoes the Add above, the same way Share does, so later tests do not find the
                // pickaxe.
                RuntimeAssetDatabase.EnableInBuild(pickaxe.AssetId, false);
                Object.DestroyImmediate(pickaxe);
                Object.DestroyImmediate(unknown);
            }
        }

        [Fact]
        public void PlayerInputAndMovementAreWrittenCompactlyAndReadBack()
        {
            var input = new PlayerInputData { Movement = Vector2.right, NextAmmo = true, Jump = true, PitchYaw = new Vector2(10f, 90f) };
            // Serializes the input and reads it back; a movement, two flags and two angles
            // together take 6 bytes.
            var read = RoundTrip(input, out int size);
            Assert.Equal(6, size);
            // UseRotation was never set on the input, yet it reads back true.
            Assert.True(read.UseRotation && read.Jump && read.NextAmmo && read.HasMove);
            Assert.False(read.Reload || read.PrevAmmo || read.Sprint);
            // Compared to one decimal place, because 6 bytes leave no room for full floats.
            Assert.Equal(1f, read.Movement.x, 1);
            Assert.Equal(90f, read.PitchYaw.y, 1);
            // No movement, no movement byte.
            RoundTrip(new PlayerInputData { Movement = new Vector2(0.1f, 0.1f), Reload = true }, out size);
            // The result is one byte less than the 6 above, and Reload is the only flag set.
            Assert.Equal(5, size);

            var state = new PlayerMovementState { IsCrouching = true, Stamina = 0.5f, LocalPosition = new Vector3(1, 2, 3), ForcedVelocity = Vector3.up * 4 };
            var readState = RoundTrip(state, out int stateSize);
            Assert.True(readState.IsCrouching && !readState.IsSprinting);
            // Position and forced velocity are compared exactly.
            Assert.Equal(new Vector3(1, 2, 3), readState.LocalPosition);
            Assert.Equal(Vector3.up * 4, readState.ForcedVelocity);
            Assert.Equal(0.5f, readState.Stamina, 1);
            state.ForcedVelocity = Vector3.zero;
            RoundTrip(state, out int stillSize);
            // Zeroing ForcedVelocity removes 12 bytes, the size of three 4-byte floats, so a zero
            // vector is left out of the state.
            Assert.Equal(stateSize - 12, stillSize);
        }

        [Fact]
        public void AStateComponentSendsARemoteClientItsWholeStateThenTheSlotsChangedSinceItsAcknowledgement()
        {
            StartSingleplayer();
            var chest = New("Chest");
            Add<NetworkIdentity>(chest);
            var inventory = Add<Inventory>(chest);
            // Fields are set by name: the inventory to sync, and a sync distance of 50.
            var sync = Add<InventorySync>(chest, "m_inventory", inventory, "m_syncDistance", 50f);
            chest.SetActive(true);
            // Three definitions whose GUIDs differ only in the last part. Share makes them known
            // so they can be sent.
            var items = new uint[] { 1, 2, 3 }.Select(id => Definition.Create<ItemDefinition>(new GUID(9, 9, 9, id))).ToArray();
            Share(items);
            inventory.Add(items[0], PropertySetReader.EmptySet, 1);
            inventory.Add(items[1], PropertySetReader.EmptySet, 1);
            NetworkServer.Spawn(chest);
            var remote = new RemoteClient();
            // Makes the remote connection a receiver of this component's updates. Unregister in
            // finally undoes it.
            WorldUpdateSystem.Register(remote.Connection, sync);
            try
            {
                // Seven frames, and the last message sent must carry both slots as a full state.
                RunFrames(7);
                var (tick, count, full, _) = ReadWorldUpdate(remote.Sent.Last());
                Assert.Equal((2u, true), (count, full));
                // The client's acknowledgement (the stand-in's server reads no remote host: handed to the connection).
                var ack = new NetworkWriter();
                ack.StartMessage(71);
                ack.WriteInt32(tick);
                ack.FinishMessage();
                // InvokeBytes is not public, so reflection delivers the acknowledgement to the
                // connection as if it had arrived over the network.
                typeof(NetworkConnection).GetMethod("InvokeBytes", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(remote.Connection, new object[] { ack.ToArray(), 1 });
                int sent = remote.Sent.Count;
                RunFrames(7);
                // With everything acknowledged and nothing changed, seven more frames send no
                // packet.
                Assert.Equal(sent, remote.Sent.Count);

                inventory.Add(items[2], PropertySetReader.EmptySet, 1);
                RunFrames(7);
                (_, count, full, int slot) = ReadWorldUpdate(remote.Sent.Last());
                // Only the third item changed since the acknowledged tick. The message holds one
                // slot, not the full state, starting at index 2, where the third item went.
                Assert.Equal((1u, false, 2), (count, full, slot));
            }
            finally
            {
                WorldUpdateSystem.Unregister(remote.Connection, sync);
                Share(items, false);
                foreach (var item in items) Object.DestroyImmediate(item);
            }
        }

        [Fact]
        public void AWagonIsSpawnedOnARemoteObserverByItsOwnMessageOnlyUnderATrain()
        {
            StartSingleplayer();
            var train = New("Train");
            Add<NetworkIdentity>(train);
            Add<TrainWagonsSync>(train);
            var wagon = Add<NetworkIdentity>(New("Wagon", train));
            Add<WagonSync>(wagon.gameObject);
            var loose = Add<NetworkIdentity>(New("LooseWagon"));
            Add<WagonSync>(loose.gameObject);
            train.SetActive(true);
            NetworkServer.Spawn(wagon);
            NetworkServer.Spawn(loose);
            // Under the train, the wagon's spawner is its WagonSync. The loose wagon gets none,
            // and the log records that.
            Assert.Same(wagon.GetComponent<WagonSync>(), wagon.spawner);
            Assert.Null(loose.spawner);
            Assert.Contains(Log, line => line.Contains("Wagon spawner disabled"));

            var remote = new RemoteClient();
            // Only the wagon's rebuild sends anything, so Sent holds exactly one packet.
            wagon.RebuildObserver(remote.Connection);
            loose.RebuildObserver(remote.Connection);
            var reader = new NetworkReader(Assert.Single(remote.Sent));
            // Skips the leading UInt16 to reach the message type.
            reader.ReadUInt16();
            Assert.Equal(55, reader.ReadInt16());
            Assert.Equal(wagon.netId, reader.ReadNetworkId());
            // After the type come the wagon's id and then its train's id.
            Assert.Equal(train.GetComponent<NetworkIdentity>().netId, reader.ReadNetworkId());
        }

        [Fact]
        public void ASubpartInASlotWithoutANetworkParentIsNotSpawnedOnARemoteObserver()
        {
            StartSingleplayer();
            var ship = New("Ship");
            var slot = New("Slot", ship);
            Add<SubpartSlot>(slot);
            var part = Add<NetworkIdentity>(New("Part", slot));
            var item = Definition.Create<ItemDefinition>(new GUID(6, 6, 6, 6));
            Add<SubpartSync>(part.gameObject, "m_subpart", Add<Subpart>(part.gameObject, "Item", item));
            try
            {
                ship.SetActive(true);
                NetworkServer.Spawn(part);
                // The slot's parent, Ship, has no NetworkIdentity, so the part gets no spawner and
                // the log reports the missing NetworkParent.
                Assert.Null(part.spawner);
                Assert.Contains(Log, line => line.Contains("does not have NetworkParent"));
                var remote = new RemoteClient();
                part.RebuildObserver(remote.Connection);
                // With no spawner, rebuilding the observer sends the remote client nothing.
                Assert.Empty(remote.Sent);
            }
            finally { Object.DestroyImmediate(item); }
        }

        // Items go over the network by their index among the definitions of the game data (none here) as it was loaded.
        private static void Share(ItemDefinition[] items, bool shared = true)
        {
            foreach (var item in items)
            {
                // shared: false reverses the Add.
                if (shared) RuntimeAssetDatabase.Add(item);
                else RuntimeAssetDatabase.EnableInBuild(item.AssetId, false);
            }
        }

        // The tick, then of the first component: its slot count and whether it is all of them, the first slot index.
        private static (int, uint, bool, int) ReadWorldUpdate(byte[] message)
        {
            var reader = new NetworkReader(message);
            // Skips the leading UInt16 and checks that the message type is 70.
            reader.ReadUInt16();
            Assert.Equal(70, reader.ReadInt16());
            int tick = reader.ReadInt32();
            reader.ReadNetworkId();
            // Skips the first component's network id, a byte and a UInt16 that come before its
            // slot count.
            reader.ReadByte();
            reader.ReadUInt16();
            // One packed value holds both the slot count and the full flag, and Utils.UnpackFlag
            // splits them. A slot index follows only in a partial update; for a full one, -1 is
            // returned.
            var (count, full) = Utils.UnpackFlag(reader.ReadPackedUInt32());
            return (tick, count, full, full ? -1 : (int)reader.ReadPackedUInt32());
        }

        /// <summary>
        /// Uses the type's default NetworkSerializer, takes writer.Position as the byte size, and
        /// deserializes from a copy of the written bytes.
        /// </summary>
        private static T RoundTrip<T>(T value, out int size)
        {
            var writer = new NetworkWriter();
            NetworkSerializer<T>.Default.Serialize(value, writer);
            size = writer.Position;
            NetworkSerializer<T>.Default.Deserialize(out var read, new NetworkReader(writer.ToArray()));
            return read;
        }

        [Fact]
        public void TheSteamSocketsTransportReportsSteamUnavailable()
        {
            var transport = Assert.IsType<SteamSocketsNetworkTransport>(Transport.Current);
            // With the last argument true, AddHost returns null. With false it returns a host
            // whose Connect and Send both fail.
            Assert.Null(transport.AddHost(0, null, true));
            using var host = transport.AddHost(0, null, false);
            Assert.Equal(-1, host.Connect("76561198000000000", 0));
            Assert.False(host.Send(1, 0, new byte[] { 1 }).IsSuccess);
            var client = new NetworkConnection();
            client.Initialize("steam", host, 1);
            // The kick is queued on the host, and the next ReceiveDisconnect reports it:
            // connection 1, with reason ReasonShutdown plus the Kicked value.
            DorvoriaNetworkManager.DisconnectClient(client, DisconnectReason.Kicked);
            Assert.True(host.ReceiveDisconnect(out int id, out int reason));
            Assert.Equal((1, SteamSocketsNetworkHost.ReasonShutdown + (int)DisconnectReason.Kicked), (id, reason));
        }

        [Fact]
        public void LanDiscoveryStillFindsAServerAfterItWasDisabledWhileListening()
        {
            int port;
            // Binding to port 0 lets the OS pick a free port. The socket is closed right away, so
            // the discovery client can listen on that port.
            using (var probe = new UdpClient(0)) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var go = New("LanDiscovery");
            var lan = Add<LanDiscoveryClient>(go, "m_udpPort", port);
            go.SetActive(true);
            // 31 frames with the listener running, then a disable and re-enable while it listens,
            // then 31 more frames.
            RunFrames(31);
            go.SetActive(false);
            go.SetActive(true);
            RunFrames(31);
            var announce = new MemoryStream();
            // A ulong followed by two length-prefixed strings written by BinaryWriter. The last
            // string is the server name checked below.
            using (var writer = new BinaryWriter(announce)) { writer.Write(7ul); writer.Write("1.0"); writer.Write("Host"); }
            using (var server = new UdpClient()) server.Send(announce.ToArray(), announce.ToArray().Length, "127.0.0.1", port);
            // The datagram arrives asynchronously, so the loop runs 30 frames and sleeps 10 ms per
            // pass until a result appears or 3 seconds pass.
            for (var wait = Stopwatch.StartNew(); lan.Results.Count == 0 && wait.ElapsedMilliseconds < 3000; Thread.Sleep(10)) RunFrames(30);
            Assert.Equal("Host", Assert.Single(lan.Results).ServerName);
        }
    }
}
