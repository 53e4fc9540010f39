/*
 * On the server, at the end of each update, scans a few registered item sources into the single
 * ItemMemory in round-robin order. A scanned source moves to the back of the tracking list. Each
 * frame is capped at ten sources and a budget of about fifty slots, so many sources are spread
 * over several frames.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public static class KnownItemsScanner
{
    /// <summary>
    /// Calling this empty method at load runs the static constructor, which subscribes OnEndUpdate.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init() { }

    static KnownItemsScanner()
    {
        ApplicationCallbacks.EndUpdate += OnEndUpdate;
    }

    private static void OnEndUpdate()
    {
        if (NetworkServer.active && TrackingBehaviour<ItemMemory>.Instance != null)
        {
            var knownItemsSources = TrackingHandler<IKnownItemsSource>.Instances;
            // With no sources the limit is 0 and the loop never touches First.
            int iterationLimit = Math.Min(10, knownItemsSources.Count);
            int slotCountLimit = 50;
            bool alwaysScan = true;
            while (iterationLimit > 0 && slotCountLimit > 0)
            {
                iterationLimit--;

                var source = knownItemsSources.First;
                int slotCount = source.SlotCount;
                
                // The first source is always scanned, even past the budget. A later one that
                // doesn't fit stays at the front, so the remaining iterations do nothing. Example:
                // slot counts 30 then 30 scan the first, leaving 20, and skip the second, which is
                // then scanned first on the next frame.
                if (alwaysScan || slotCount <= slotCountLimit)
                {
                    TrackingHandler<IKnownItemsSource>.MoveInstanceLast(source);
                    alwaysScan = false;
                    slotCountLimit -= slotCount;

                    source.Scan(TrackingBehaviour<ItemMemory>.Instance);
                }
            }
        }
    }
}
