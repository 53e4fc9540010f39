/*
 * Acts as a HUD marker that follows a damaged target. It registers with HudMarkerLookup while
 * enabled and removes itself when disabled. SetTarget supplies the position source, either a
 * Transform or an IMarkerLocation. With neither set, Position is the zero vector and IsVisible
 * reports false.
 */
using Rock.Unity;
using UnityEngine;

public class DamageHudMarker : MonoBehaviour, IHudMarker
{
    [SerializeField, Tooltip("Priority of the hud markers, low priority markers get hidden sooner")]
    private float m_priority = 0.0f;

    [SerializeField]
    private string m_helpCommand = null;

    [SerializeField]
    private float m_helpCommandDistance = 15.0f;

    [SerializeField]
    private float m_visibilityDistance = 10000f;

    [NotNull]
    [SerializeField]
    private DamageHudMarkerElement m_uiElement = null;

    private Health m_target;
    private Transform m_targetTransform;
    /// <summary>
    /// Each SetTarget overload leaves exactly one of m_targetTransform and m_targetLocation set and
    /// clears the other.
    /// </summary>
    private IMarkerLocation m_targetLocation;

    public Component Owner { get { return this; } }

    public HudMarkerElement UiElement { get { return m_uiElement; } }

    public Vector3 Position
    {
        get
        {
            Vector3? position;
            // With no target set, default gives Vector3.zero.
            if (!TryGetPosition(out position)) { return default; }
            return position.Value;
        }
    }

    public Health Health { get { return m_target; } }

    public string HelpCommand { get { return m_helpCommand; } }

    public float HelpCommandDistance { get { return m_helpCommandDistance; } }

    public bool IsDynamic { get { return true; } }

    private void OnEnable()
    {
        // Position is read when the marker is enabled, so an untargeted marker is registered at
        // the origin.
        HudMarkerLookup.Add(this, Position, m_visibilityDistance);
    }

    private void OnDisable()
    {
        HudMarkerLookup.Remove(this);
    }

    public bool IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        Vector3? _position;
        if (TryGetPosition(out _position))
        {
            position = _position.Value;
            priority = m_priority;
            // Comparing squared lengths avoids a square root: with the default distance of 10000
            // the limit is 1e8, so a marker 50 units away (2500) is visible. The strict less-than
            // hides a marker at exactly the limit.
            return (_position.Value - source).sqrMagnitude < (m_visibilityDistance * m_visibilityDistance);
        }
        position = default;
        // Priority is still written on failure, because out parameters must always be assigned.
        priority = m_priority;
        return false;
    }

    /// <summary>
    /// Sets up this marker to track the target with the given <see cref="IMarkerLocation"/>.
    /// </summary>
    public void SetTarget(Health target, IMarkerLocation markerLocation)
    {
        m_target = target;
        // The transform is cleared because TryGetPosition checks it before the location.
        m_targetTransform = null;
        m_targetLocation = markerLocation;
    }

    /// <summary>
    /// Sets up this marker to track the target with the given <see cref="Transform"/>.
    /// </summary>
    public void SetTarget(Health target, Transform markerTransform)
    {
        m_target = target;
        m_targetTransform = markerTransform;
        m_targetLocation = null;
    }

    private bool TryGetPosition(out Vector3? position)
    {
        // The transform wins whenever it is set.
        if (m_targetTransform != null)
        {
            position = m_targetTransform.position;
            return true;
        }
        if (m_targetLocation != null)
        {
            position = m_targetLocation.Location;
            return true;
        }
        position = default;
        return false;
    }
}
