/*
 * Shows m_isSafe while the watched interior is inside an interior zone or within any active
 * BlastWaveSafeZone. The watched interior is either the assigned one or the local player's. The
 * zone list is a snapshot taken from tracking whenever it is marked dirty, which happens on enable
 * and on any zone added or removed. Checking is spread over frames: each Update tests a slice
 * starting at m_currentIndex, so one pass takes about m_spreadDuration seconds. The visible state
 * changes only when a pass finds a safe zone or checks them all.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Enables/disables game objects if player is in safe location
/// </summary>
public class EruptionSafetySwitch : MonoBehaviour, ITrackingHandlerCallback<BlastWaveSafeZone>
{
    #region Private Fields
    [NotNull]
    [SerializeField]
    [Tooltip("Object enabled when player is in safe location")]
    private GameObject m_isSafe;
    [SerializeField]
    [Tooltip("Player interior behaviour, when null local player is used")]
    InteriorBehaviour m_interiorBehaviour;
    [SerializeField]
    [Tooltip("Spread safe zone update over this time")]
    float m_spreadDuration = 0.7f;

    /// <summary>
    /// The snapshot is rebuilt only when a pass starts at index 0, so the list never changes
    /// mid-pass.
    /// </summary>
    bool m_isDirty = default;

    List<BlastWaveSafeZone> m_safeZones = new List<BlastWaveSafeZone>(32);

    int m_currentIndex;

    InteriorBehaviour m_localPlayerInterior;
    #endregion

    #region Private Properties
    [Validate("Component is under InteriorBehaviour, but does not directly reference it, this is likely an error, because LocalPlayer will be used instead")]
    protected bool ValidateInteriorBehaviour => m_interiorBehaviour != null || GetComponentInParent<InteriorBehaviour>() == null;
    #endregion

    #region Main Methods
    void OnEnable()
    {
        TrackingBehaviour<BlastWaveSafeZone>.Callbacks.Subscribe(this);
        m_isDirty = true;
    }

    void OnDisable()
    {
        TrackingBehaviour<BlastWaveSafeZone>.Callbacks.Unsubscribe(this);
    }

    void Update()
    {
        if (!TryGetInterior(out var interior))
        {
            // Without an interior, m_isSafe keeps its last state.
            return;
        }

        if (interior.IsInside)
        {
            // Being inside counts as safe and restarts the pass.
            m_currentIndex = 0;
            m_isSafe.SetActive(true);
            return;
        }

        if (m_isDirty && m_currentIndex == 0)
        {
            m_isDirty = false;
            m_safeZones.Clear();
            var instances = TrackingBehaviour<BlastWaveSafeZone>.Instances;
            foreach (var zone in instances)
            {
                m_safeZones.Add(zone);
            }
        }

        // With no zones, the interior is always unsafe.
        if (m_safeZones.Count == 0)
        {
            m_isSafe.SetActive(false);
            return;
        }

        if (PartialUpdate(interior.transform.position, m_safeZones, ref m_currentIndex, m_spreadDuration, out var isSafe))
        {
            // Until a pass completes, m_isSafe keeps its previous state.
            m_currentIndex = 0;
            m_isSafe.SetActive(isSafe);
        }

    }

    public void OnAdded(BlastWaveSafeZone instance)
    {
        m_isDirty = true;
    }

    public void OnRemoved(BlastWaveSafeZone instance)
    {
        m_isDirty = true;
    }

    private static bool PartialUpdate(Vector3 position, ListReader<BlastWaveSafeZone> safeZones, ref int currentIndex, float spreadDuration, out bool isSafe)
    {
        // The slice size is zones times frame time divided by duration, rounded up. With 100
        // zones, 0.0167 s and 0.7 s this gives ceil(2.39) = 3 zones per frame.
        int count = Mathf.CeilToInt(safeZones.Count * Time.smoothDeltaTime / spreadDuration);
        // The slice is clamped to the zones that remain, so the index never runs past the end.
        count = Mathf.Min(count, safeZones.Count - currentIndex);

        for (int i=0; i<count; i++)
        {
            var zone = safeZones[currentIndex];            

            // Destroyed or disabled zones are skipped.
            if (zone != null && zone.isActiveAndEnabled && zone.IsSafe(position))
            {
                isSafe = true;
                // The pass ends early without advancing, and the caller resets the index.
                return true;
            }

            ++currentIndex;
        }

        isSafe = false;
        // False means the pass is unfinished and continues next frame.
        return currentIndex >= safeZones.Count;
    }

    private bool TryGetInterior(out InteriorBehaviour interior)
    {
        if (m_interiorBehaviour != null)
        {
            interior = m_interiorBehaviour;
            return true;
        }

        // The local player's InteriorBehaviour is cached in m_localPlayerInterior after the first
        // lookup.
        if (Player.Local.TryCacheComponentSafe(ref m_localPlayerInterior))
        {
            interior = m_localPlayerInterior;
            return true;
        }

        interior = null;
        return false;
    }
    #endregion
}
