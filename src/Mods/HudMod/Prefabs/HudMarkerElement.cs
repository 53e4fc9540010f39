/*
 * UI element that Initialize binds to a marker source and a viewer object; it switches between
 * on-screen and off-screen child objects as IsOnScreen changes. Subclasses read Source and Viewer
 * and add their own setup through OnInitialize.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
public class HudMarkerElement : MonoBehaviour
{
    [SerializeField]
    [Tooltip("This object is visible only when HUD marker is on screen")]
    private GameObject m_onScreen;

    [SerializeField]
    [Tooltip("This object is visible only when HUD marker is off screen")]
    private GameObject m_offScreen;

    private IHudMarker m_source;
    private GameObject m_viewer;

    public IHudMarker Source => m_source;

    [DisplayPlay]
    public GameObject Viewer => m_viewer;

    /// <summary>
    /// The cast holds because RequireComponent keeps a RectTransform on this object.
    /// </summary>
    public new RectTransform transform => (RectTransform)base.transform;

    [DisplayPlay]
    public Component Owner => m_source?.Owner;

    private bool m_isOnScreen = true;

    public virtual bool IsOnScreen
    {
        get => m_isOnScreen;
        set
        {
            if (m_isOnScreen != value)
            {
                m_isOnScreen = value;
                ActivateOnOffScreenElements();
            }
        }
    }

    private void ActivateOnOffScreenElements()
    {
        if (m_onScreen != null) m_onScreen.SetActive(m_isOnScreen);
        if (m_offScreen != null) m_offScreen.SetActive(!m_isOnScreen);
    }

    public void Initialize(IHudMarker source, GameObject viewer)
    {
        m_source = source;
        m_viewer = viewer;

        // The IsOnScreen setter acts only on a change, so this call applies the current state
        // (true unless already set) to both children.
        ActivateOnOffScreenElements();

        OnInitialize();
    }

    protected virtual void OnInitialize()
    {

    }
}
