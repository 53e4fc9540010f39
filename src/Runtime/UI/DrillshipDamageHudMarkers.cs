/*
 * Keeps a pooled damage marker on each health object of the local player's primary drillship whose
 * level lies strictly between 0 and 1. It tracks the drillship runtime and its module version.
 * When either changes, every marker returns to the pool, the markers are rebuilt and the
 * health-changed subscription is redone. Otherwise, LateUpdate drops markers whose health object
 * is gone or out of range. Health-changed events add or remove a marker when a level crosses the
 * visible range.
 */
using System.Collections.Generic;
using UnityEngine;

[DefaultExecutionOrder(-100)]
public class DrillshipDamageHudMarkers : MonoBehaviour
{
    /// <summary>
    /// Static scratch list that collects keys to remove, because the dictionary cannot be modified
    /// while it is being enumerated.
    /// </summary>
    private static readonly List<Health> m_tmpHealth = new List<Health>(32);

    [SerializeField]
    private string m_markerId = "Damage";
    [NotNull]
    [SerializeField]
    private DamageHudMarker m_markerPrefab;

    private TrainCrewMember m_crewMember;
    private TrainRuntime m_trainRuntime;
    /// <summary>
    /// Set to -1 while there is no runtime.
    /// </summary>
    private int m_trainRuntimeVersion;
    private GameObjectEvents m_trainEvents;

    private Dictionary<Health, DamageHudMarker> m_activeMarkers = new Dictionary<Health, DamageHudMarker>();
    private List<DamageHudMarker> m_pool = new List<DamageHudMarker>();

    private EventHandler<HealthChangedEvent> m_eventHandler;
    private EventInstance<HealthChangedEvent> m_event;

    private void Awake()
    {
        // The delegate is created once so that Unsubscribe receives the same instance that was
        // subscribed.
        m_eventHandler = OnHealthChanged;
    }

    private void OnEnable()
    {
        UpdateTrainRuntime();
        EnableMarkers();
    }

    private void OnDisable()
    {
        DisableMarkers();
    }

    private void LateUpdate()
    {
        // A new runtime or module version means a full rebuild; otherwise only stale markers are
        // pruned.
        if (UpdateTrainRuntime())
        {
            DisableMarkers();
            EnableMarkers();
        }
        else
        {
            DisableInvalidMarkers();
        }
    }

    private bool UpdateTrainRuntime()
    {
        TrainRuntime oldRuntime = m_trainRuntime;
        int oldRuntimeVersion = m_trainRuntimeVersion;

        // The chain stops at the first missing link. If the runtime has no GameObjectEvents, one
        // is added so the health event has a source to bind to.
        if (Player.Local.TryCacheComponentSafe(ref m_crewMember)
            && m_crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_trainRuntime)
            && !m_trainRuntime.TryCacheComponent(ref m_trainEvents))
        {
            m_trainEvents = m_trainRuntime.gameObject.AddComponent<GameObjectEvents>();
        }

        m_trainRuntimeVersion = m_trainRuntime != null ? m_trainRuntime.ModulesVersion : -1;
        // Returns true when the runtime reference or its module version differs from the previous
        // call.
        return m_trainRuntime != oldRuntime || m_trainRuntimeVersion != oldRuntimeVersion;
    }

    private void EnableMarkers()
    {
        if (m_trainRuntime != null)
        {
            foreach (Health health in m_trainRuntime.HealthObjects)
            {
                if (IsVisible(health.Level))
                {
                    AddMarker(health);
                }
            }

            // The event is bound and subscribed only after the current health objects have
            // markers.
            m_event.Init(m_trainEvents);
            m_event.Subscribe(m_eventHandler);
        }
    }

    private void DisableMarkers()
    {
        // The guard skips unsubscribing before the event has ever been initialized.
        if (!m_event.IsNull)
        {
            m_event.Unsubscribe(m_eventHandler);
        }

        // Markers are deactivated and pooled rather than destroyed.
        foreach (KeyValuePair<Health, DamageHudMarker> kvp in m_activeMarkers)
        {
            kvp.Value.gameObject.SetActive(false);
            m_pool.Add(kvp.Value);
        }

        m_activeMarkers.Clear();
    }

    private void DisableInvalidMarkers()
    {
        using (m_tmpHealth.Temporary())
        {
            foreach (KeyValuePair<Health, DamageHudMarker> kvp in m_activeMarkers)
            {
                // A destroyed Health compares equal to null through Unity's overloaded ==, so its
                // marker is released as well.
                if (kvp.Key == null || !IsVisible(kvp.Key.Level))
                {
                    m_tmpHealth.Add(kvp.Key);
                }
            }

            foreach (Health health in m_tmpHealth)
            {
                RemoveMarker(health);
            }
        }
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        // Only crossings matter. Going from 1 to 0.8 adds a marker, 0.2 to 0 removes it, and 0.5
        // to 0.4 does nothing.
        bool wasVisible = IsVisible(eventArgs.OriginalHealthLevel);
        bool isVisible = IsVisible(eventArgs.NewHealthLevel);

        if (!wasVisible && isVisible)
        {
            AddMarker(eventArgs.Sender);
        }
        else if (wasVisible && !isVisible)
        {
            RemoveMarker(eventArgs.Sender);
        }
    }

    private void AddMarker(Health health)
    {
        // Reuses a pooled marker when one is available, otherwise instantiates a new one under
        // this object.
        if (!m_pool.TryPop(out DamageHudMarker marker))
        {
            marker = Instantiate(m_markerPrefab, transform);
        }

        // Anchor priority: the named marker m_markerId, then an IMarkerLocation, then the health
        // object's own transform.
        if (health.TryGetComponent(out GameObjectMarkers markers))
        {
            marker.SetTarget(health, markers[m_markerId]);
        }
        else if (health.TryGetComponent(out IMarkerLocation location))
        {
            marker.SetTarget(health, location);
        }
        else
        {
            marker.SetTarget(health, health.transform);
        }

        marker.gameObject.SetActive(true);
        // Dictionary.Add throws if this health object already has a marker.
        m_activeMarkers.Add(health, marker);
    }

    private void RemoveMarker(Health health)
    {
        // Removing a health object that has no marker does nothing.
        if (m_activeMarkers.Remove(health, out DamageHudMarker marker))
        {
            marker.gameObject.SetActive(false);
            m_pool.Add(marker);
        }
    }

    private static bool IsVisible(float healthLevel)
    {
        // Full and zero health both hide the marker.
        return healthLevel > 0f && healthLevel < 1f;
    }
}
