/*
 * Drives an expanding spherical blast from this transform: while the island is in IslandState and
 * past DelaySeconds, the radius grows from StartRadius to MaxRadius at Speed, then holds for
 * ExtraDuration. When the blast starts, every tracked BlastWaveBehaviour is captured in a list
 * sorted by squared distance, farthest first. Update walks that list from its nearest end and hits
 * objects inside the radius that are not in a safe zone. Behaviours that appear or vanish
 * mid-blast reach the list through the tracking callbacks. When the blast ends, remaining
 * IgnoreDistance objects are hit, and the optional post process volume fades once the island state
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class BlastWave : TrackingBehaviour<BlastWave>, ITrackingHandlerCallback<BlastWaveBehaviour>
{
    [Tooltip("Extra duration after the blastwave reaches max radius (never extends into next island state).")]
    public float ExtraDuration = 30f;
    [Tooltip("The speed with which the wave travels, in m/s")]
    public float Speed = 50f;
    [Tooltip("Starting radius of the blast wave, in meters")]
    public float StartRadius = 10f;
    [Tooltip("Maximum radius of the blast wave, in meters")]
    public float MaxRadius = 400f;
    [Tooltip("Island state in which is the blast wave active")]
    public IslandState IslandState;
    [Tooltip("Delay in seconds after island state activates")]
    public float DelaySeconds;
    [Tooltip("Optional trigger which gets enabled and scaled with blast wave, use for custom effects")]
    public SphereCollider OptionalTrigger;
    [Tooltip("Post processing volume which gets faded away when blast ends")]
    public Volume PostProcessVolumeUrp;
    [Tooltip("Length of the post process fade out")]
    public float PostProcessFadeTime = 4f;

    private List<Info> m_objects;
    private bool m_isRunning;
    private int m_frameCount;

    /// <summary>
    /// Seconds to grow from start to max radius; with the defaults (400 - 10) / 50 = 7.8.
    /// </summary>
    public float Duration => (MaxRadius - StartRadius) / Speed;
    [Display]
    public bool IsActive => Island.CurrentState == IslandState && Island.Current.StateElapsedTime >= DelaySeconds && Island.Current.StateElapsedTime < DelaySeconds + Duration + ExtraDuration;
    [Display]
    public float Radius => Island.CurrentState == IslandState
        ? Mathf.Lerp(StartRadius, MaxRadius, Mathf.InverseLerp(DelaySeconds, DelaySeconds + Duration, Island.Current.StateElapsedTime))
        : StartRadius;

    private void OnValidate()
    {
        DelaySeconds = Mathf.Max(DelaySeconds, 0f);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BlastWaveBehaviour.Callbacks.Unsubscribe(this);
    }

    private void OnDestroy()
    {
        BlastWaveBehaviour.Callbacks.Unsubscribe(this);
    }

    /// <summary>
    /// Returns the state-elapsed time at which the wave front reaches the position; with the
    /// defaults, a point 110 m away is hit at DelaySeconds + 100 / 50, that is 2 seconds after the
    /// delay.
    /// </summary>
    public float GetHitTime(Vector3 position)
    {
        var distance = Vector3.Distance(position, transform.position);
        var distance2 = distance - StartRadius;
        if (distance < StartRadius)
        {
            return DelaySeconds;
        }

        if (distance > MaxRadius)
        {
            return float.PositiveInfinity; // Not hit
        }

        return DelaySeconds + (distance2 / Speed);
    }

    /// <summary>
    /// Runs only while subscribed, that is between BeginBlast and EndBlast or disable. An object
    /// that opts out and spawns inside the current radius is never tracked by this blast.
    /// </summary>
    private void OnAdded(BlastWaveBehaviour obj)
    {
        var distanceSqr = Vector3.SqrMagnitude(transform.position - obj.transform.position);
        if (obj.IgnoreWhenSpawnedInside && distanceSqr < (Radius * Radius))
        {
            return;
        }

        var info = new Info { Hit = obj, DistanceSquared = distanceSqr };
        m_objects.InsertSorted(info);
    }

    /// <summary>
    /// The list is cleared and reused across blasts, so each blast starts from a fresh snapshot of
    /// all instances.
    /// </summary>
    private void BeginBlast()
    {
        if (m_objects == null)
        {
            m_objects = new List<Info>(BlastWaveBehaviour.Instances.Count); // Ensure capacity upfront to limit garbage
        }
        else
        {
            m_objects.Clear();
            m_objects.EnsureCapacity(BlastWaveBehaviour.Instances.Count, 2f);
        }

        foreach (var instance in BlastWaveBehaviour.Instances)
        {
            var distanceSqr = Vector3.SqrMagnitude(transform.position - instance.transform.position);
            var info = new Info { Hit = instance, DistanceSquared = distanceSqr };
            m_objects.Add(info);
        }

        // Info sorts in reverse, so the nearest object ends up last, where Update starts scanning.
        m_objects.Sort(ComparableComparer<Info>.Instance);

        if (OptionalTrigger != null)
        {
            OptionalTrigger.enabled = true;
        }

        if (PostProcessVolumeUrp != null)
        {
            PostProcessVolumeUrp.enabled = true;
            PostProcessVolumeUrp.weight = 1f;
        }

        // Subscribing only after the snapshot lets later arrivals come in through OnAdded instead
        // of being listed twice.
        BlastWaveBehaviour.Callbacks.Subscribe(this);
        m_isRunning = true;
    }

    private void EndBlast()
    {
        // Entries still in the list were never reached by the wave front or were in a safe zone,
        // so only IgnoreDistance ones outside safe zones are hit here.
        if (!DevSettings.Instance.DisableBlastDeath)
        {
            // Hit remaining behavious that want to be hit always when blast ends
            for (int i = m_objects.Count - 1; i >= 0; i--)
            {
                var info = m_objects[i];
                if (info.Hit.IgnoreDistance && !IsInSafeZone(info.Hit.transform.position))
                {
                    info.Hit.OnHit(this);
                }
            }
        }

        // Unsubscribe to new behaviours
        BlastWaveBehaviour.Callbacks.Unsubscribe(this);
        m_objects.Clear();
        // When a volume exists, the trigger stays on until the fade in Update brings the weight to
        // zero.
        if (OptionalTrigger != null && PostProcessVolumeUrp == null)
        {
            OptionalTrigger.enabled = false;
        }
        m_isRunning = false;
    }

    private void Update()
    {
        if (!m_isRunning && IsActive)
        {
            BeginBlast();
        }
        else if (m_isRunning && !IsActive)
        {
            EndBlast();
        }

        // Post process fade
        if (Island.CurrentState != IslandState && PostProcessVolumeUrp != null && PostProcessVolumeUrp.enabled)
        {
            // The weight drops by 1 / PostProcessFadeTime per second; with 4 seconds that is 0.25
            // per second.
            PostProcessVolumeUrp.weight = Mathf.Max(0f, PostProcessVolumeUrp.weight - Time.deltaTime / PostProcessFadeTime);
            if (PostProcessVolumeUrp.weight <= 0f)
            {
                PostProcessVolumeUrp.enabled = false;

                if (OptionalTrigger != null)
                {
                    OptionalTrigger.enabled = false;
                }
            }
        }

        if (m_isRunning)
        {
            var radius = Radius;
            var sqrRadius = radius * radius;

            if (OptionalTrigger != null)
            {
                OptionalTrigger.radius = radius;
            }

            // Find blasted objects
            if (m_frameCount++ > 2) // Skip few frames, to give behaviours time to start tracking, this change isn't noticeable
            {
                // Scans from the nearest entry outward.
                for (int i = m_objects.Count - 1; i >= 0; i--)
                {
                    var info = m_objects[i];
                    // Stored distances come from when the entry was added; every earlier entry is
                    // at least this far, so none of them can be inside either.
                    if (info.DistanceSquared > sqrRadius)
                    {
                        break; // List is sorted, we are at the max distance
                    }

                    // An object that has moved out of reach is skipped but kept, so a later frame
                    // can still hit it.
                    if (Vector3.SqrMagnitude(info.Hit.transform.position - transform.position) > sqrRadius) // Hit units might have moved closer, check again
                    {
                        continue;
                    }

                    if (IsInSafeZone(info.Hit.transform.position)) // Check safe zones
                    {
                        continue;
                    }

                    // Hit Unit
                    m_objects.RemoveAt(i);
                    // The entry is removed even when blast death is disabled, so an object is
                    // processed at most once per blast.
                    if (!DevSettings.Instance.DisableBlastDeath)
                    {
                        info.Hit.OnHit(this);
                    }
                }
            }
        }
    }

    private bool IsInSafeZone(Vector3 position)
    {
        foreach (var safeZone in BlastWaveSafeZone.Instances)
        {
            if (safeZone.IsSafe(position))
            {
                return true;
            }
        }

        return false;
    }

    private void OnDrawGizmos()
    {
        if (IsActive)
        {
            Gizmos.DrawWireSphere(transform.position, Radius);
        }
    }

    void ITrackingHandlerCallback<BlastWaveBehaviour>.OnAdded(BlastWaveBehaviour behaviour)
    {
        OnAdded(behaviour);
    }

    void ITrackingHandlerCallback<BlastWaveBehaviour>.OnRemoved(BlastWaveBehaviour behaviour)
    {
        // Removes every entry that refers to the behaviour, so a destroyed object is never hit.
        for (int i = m_objects.Count - 1; i >= 0; i--)
        {
            if (m_objects[i].Hit == behaviour)
            {
                m_objects.RemoveAt(i);
            }
        }
    }

    private struct Info : System.IComparable<Info>
    {
        public BlastWaveBehaviour Hit;
        public float DistanceSquared;

        /// <summary>
        /// Compares other against this, so larger distances sort first.
        /// </summary>
        public int CompareTo(Info other) => other.DistanceSquared.CompareTo(DistanceSquared); // Reverse value order
    }
}
