/*
 * Before each server object update, places every ready connection that observes a drillship grid
 * into one of three bands by its distance to the grid's centre. When a connection's band changes,
 * the grid's modules and subparts are queued for an observer rebuild for that connection. Band
 * thresholds use hysteresis so a connection near a boundary doesn't flip back and forth, and
 * players allowed to use a drillship's crew are raised to the interior band. The queue is drained
 * gradually, about a sixtieth of its length per update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


public static class NetworkParentSegmentBands {
    private struct Element {
        public NetworkIdentity Identity;
        public NetworkConnection Connection;

        public Element(NetworkIdentity identity, NetworkConnection connection) {
            Identity = identity;
            Connection = connection;
        }
    }


    /// <summary>
    /// Bands grow as the connection gets closer: 0 is far, 1 is within exterior range, and 2 is
    /// within interior range.
    /// </summary>
    public const int BandDrillship = 0;
    public const int BandExterior = 1;
    public const int BandInterior = 2;


    /// <summary>
    /// Holds pending per-connection rebuilds across updates, so a band change may take several
    /// updates to be fully applied.
    /// </summary>
    private static Queue<Element> m_queue = new Queue<Element>(1024);



    [RuntimeInitializeOnLoadMethod]
    static void Init() {
        NetworkServer.BeforeUpdateObjects += UpdateObservers;
    }

    private static void UpdateObservers() {
        foreach (var drillship in Drillship.Instances) {
            // Only drillships that are TrainWagons have a crew; for others crew stays null and no
            // crew override applies.
            TrainCrew crew = drillship.TryCast<TrainWagons>(out var wagons) 
                           ? wagons.Crew : null;

            foreach (var grid in drillship.Grids) {
                var parent = grid.NetworkParent;
                var center = grid.WorldCenter;

                for (int i = 0; i < NetworkServer.connections.Count; i++) {
                    var conn = NetworkServer.connections[i];
                    if (conn != null && conn.isReady && 
                        parent.netIdentity.HasObserver(conn)) {
                        UpdateBands(parent, center, conn, crew);
                    }
                }
            }

        }

        // Rebuilds a sixtieth of the backlog, rounded up: 130 queued gives ceil(2.17) = 3 this
        // update, and any non-empty queue gives at least one.
        int rebuildCount = Math.Min(m_queue.Count, Mathf.CeilToInt(m_queue.Count / 60f));
        while (rebuildCount-- > 0) {
            var element = m_queue.Dequeue();

            // Entries can go stale while waiting, so destroyed identities, identities no longer on
            // the server and connections that are not ready are skipped.
            if (element.Identity != null && element.Identity.isServer && element.Connection.isReady) {
                element.Identity.RebuildObserver(element.Connection);
            }
        }
    }

    private static void UpdateBands(NetworkParent netParent, Vector3 center, 
                                    NetworkConnection connection, TrainCrew crew) {
        int bandInterior = BandInterior;


        int old = netParent.GetBand(connection);
        int band = CalculateBand(old, connection.GetDistanceSq(center));

        // A player allowed to use the crew is raised to the interior band regardless of distance.
        if (band < bandInterior && crew != null && 
            connection.TryGetPlayer(out var connectionPlayer) && 
            crew.CanUse(connectionPlayer)) {
            band = bandInterior;
        }

        if (band != old) {
            netParent.SetBand(connection, band);

            // Moving between 1 and 2 queues only interior modules, between 0 and 1 only exterior
            // ones, and between 0 and 2 both; subparts are queued for any change.
            bool interior = band == BandInterior || old == BandInterior;
            bool exterior = band == BandDrillship || old == BandDrillship;

            QueueInstances(netParent, connection, interior, exterior);
        }
    }

    private static int CalculateBand(int currentBand, float distSq) {
        const int bandInterior = 2;
        const int bandExterior = 1;

        GameplayConfig config = GlobalConfig<GameplayConfig>.Value;

        float hysteresis = config.SyncHysteresisDistance;

        // Hysteresis widens a band's radius only for a connection already inside it: with an
        // interior distance of 50 and hysteresis of 10, a connection enters band 2 below 50 but
        // leaves only at 60 or more.
        float distInterior = config.DrillshipInteriorSyncDistance +
            (currentBand < bandInterior ? 0f : hysteresis);

        float distExterior = config.DrillshipExterierSyncDistance +
            (currentBand < bandExterior ? 0f : hysteresis);

        // Radii are squared so they can be compared with the squared distance from GetDistanceSq
        // without taking a square root.
        if (distSq < MathUtil.Square(distInterior)) {
            return bandInterior;
        }
        else if (distSq < MathUtil.Square(distExterior)) {
            return bandExterior;
        }
        else {
            return 0;
        }
    }

    private static void QueueInstances(NetworkParent parent, NetworkConnection client, bool interior, bool exterior) {
        foreach (var child in parent.Children) {
            if (child.TryCast<GridContainer>(out var grid)) {
                foreach(var module in grid.Modules) {
                    if (module.IsInteriorModule ? interior : exterior) {
                        m_queue.Enqueue(new Element(module.netIdentity, client));
                    }
                }
            }
            else if (child.TryCast<SubpartSlot>(out var slot) && slot.Subpart != null) {
                m_queue.Enqueue(new Element(slot.Subpart.netIdentity, client));
            }
        }
    }
}
