/*
 * Base for scene objects that register as HUD markers in the static HudMarkerLookup while enabled,
 * in edit mode as well. Enabling adds the marker with its current position and visibility
 * distance, and disabling removes it. Start pushes the position once more. Later property changes
 * reach the lookup only through IsDynamic, UpdatePosition or RefreshMarker.
 */
using Rock.Unity;
using UnityEngine;

[ExecuteInEditMode]
public abstract class HudMarkerBehaviour : MonoBehaviour, IHudMarker
{
    [SerializeField]
    [Tooltip("Priority of the hud markers, low priority markers get hidden sooner")]
    protected float m_priority;

    [SerializeField]
    [Tooltip("True when object is dynamic and position must be updated constantly")]
    private bool m_isDynamic;

    public abstract HudMarkerElement UiElement { get; }
    Component IHudMarker.Owner => this;

    public virtual Vector3 Position => transform.position;

    public bool IsDynamic
    {
        get => m_isDynamic;
        set
        {
            if (m_isDynamic != value)
            {
                m_isDynamic = value;
                HudMarkerLookup.UpdateDynamic(this);
            }
        }
    }

    public float Priority
    {
        get => m_priority;
        set => m_priority = value;
    }

    public float VisibilityDistance
    {
        get => m_visibilityDistance;
        set => m_visibilityDistance = value;
    }

    private void OnValidate()
    {
        // The call runs later, and the null check skips a component that was destroyed before
        // then.
        EditorUtils.DelayCall(() =>
        {
            if (this != null)
            {
                RefreshMarker();
            }
        });
    }

    protected virtual void OnEnable()
    {
        AddMarker();
    }

    protected virtual void OnDisable()
    {
        RemoveMarker();
    }

    private void Start()
    {
        UpdatePosition();
    }

    public void RefreshMarker()
    {
        // The marker is added back only if it was registered, so an inspector edit on a disabled
        // component does not register it.
        if (RemoveMarker())
        {
            AddMarker();
        }
    }

    private bool AddMarker()
    {
        return HudMarkerLookup.Add(this, Position, m_visibilityDistance);
    }

    private bool RemoveMarker()
    {
        return HudMarkerLookup.Remove(this);
    }

    public bool UpdatePosition()
    {
        return HudMarkerLookup.UpdatePosition(this, Position, m_visibilityDistance);
    }

    [SerializeField]
    protected float m_visibilityDistance = 10000f;

    public virtual bool IsVisible(Vector3 source, out Vector3 position, out float priority)
    {
        position = Position;
        priority = m_priority;
        // Squared values avoid a square root. With the default 10000, a marker 500 away gives
        // 250000 < 100000000, so it is visible.
        return (position - source).sqrMagnitude < m_visibilityDistance * m_visibilityDistance;
    }
}
