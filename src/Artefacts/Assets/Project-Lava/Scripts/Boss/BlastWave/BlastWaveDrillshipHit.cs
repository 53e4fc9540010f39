/*
 * Damages a drillship's exposed modules one by one when a blast wave hits while its TrainWagons
 * are not safe. OnHit gathers the non-interior modules, skipping low ones while underground,
 * shuffles them and hands them to a coroutine that spreads lethal damage over about 1.5 seconds.
 * The list stays non-empty until that coroutine clears it, so hits during the sequence are
 * ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TrainWagons))]
public class BlastWaveDrillshipHit : BlastWaveBehaviour
{
    private TrainWagons m_wagons;
    private List<GameObject> m_destroyList;

    private void Awake()
    {
        m_wagons = gameObject.TryGetComponentSafe<TrainWagons>();
    }

    public override void OnHit(BlastWave blastWave)
    {
        if (!m_wagons.IsSafe)
        {
            if (m_destroyList == null)
            {
                m_destroyList = new List<GameObject>();
            }
            else if (m_destroyList.Count > 0)
            {
                return;
            }

            var hitPosition = transform.position;
            var hitDirection = (blastWave.transform.position - hitPosition).normalized;

            // De-load modules
            LoadModules(m_wagons, m_destroyList);
            m_destroyList.Shuffle();

            // Destroy them slowly
            StartCoroutine(DestroyCoroutine(m_destroyList, hitDirection, blastWave.gameObject));
        }
    }

    private static void LoadModules(TrainWagons wagons, List<GameObject> destroyList)
    {
        var isUndergroundState = wagons.Train.State == TrainState.Underground;
        foreach (var module in wagons.GetModules())
        {
            if (!module.IsInteriorModule) // Don't kill player
            {
                if (!isUndergroundState || !IsSafe(module, wagons.transform.position)) // Ignore modules safe underground
                {
                    destroyList.Add(module.gameObject);
                }
            }
        }
    }

    private static bool IsSafe(GridModule module, Vector3 drillshipPosition)
    {
        // The local offset is a quarter of x and z and half of y, so a Size of (4, 2, 4) gives (1,
        // 1, 1). It is turned into world space, and only its y decides the top.
        var size = Vector3.Scale(module.Size, new Vector3(0.5f, 1f, 0.5f)) * 0.5f; // Half width, half length, full height
        var top = (module.transform.position + module.transform.TransformVector(size)).y; // Top of the module, is it above drillship?
        return top < drillshipPosition.y;
    }

    private static IEnumerator DestroyCoroutine(List<GameObject> destroyList, Vector3 hitNormal, GameObject source)
    {
        // The interval is 1.5 s divided by the module count, so 6 modules wait 0.25 s each; the
        // wait follows every module, the last one included, so the list is cleared only after the
        // full span.
        var wait = new WaitForSeconds(1.5f / destroyList.Count);
        foreach (var destroy in destroyList)
        {
            if (destroy != null)
            {
                destroy.gameObject.Raise(new DamageEvent(1000000f, DamageType.Eruption, destroy.transform.position, hitNormal, source));
            }

            yield return wait;
        }

        destroyList.Clear();
    }
}
