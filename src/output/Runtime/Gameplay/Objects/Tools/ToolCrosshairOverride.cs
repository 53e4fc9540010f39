/*
 * While enabled, swaps the tool's crosshair prefab for m_override, after m_delay seconds when the
 * delay is positive. On disable it stops any pending swap and restores the prefab captured in
 * OnEnable.
 */
using UnityEngine;

/// <summary>
/// Overrides tool crosshair when it is visible
/// </summary>
public class ToolCrosshairOverride : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Tool m_weapon;
    
    [NotNull]
    [SerializeField] private RectTransform m_override;
    
    [SerializeField, Tooltip("Delay before the crosshair is switched to override")] 
    private float m_delay = 0.05f;

    private Routine m_routine;
    private RectTransform m_original;

    private void OnValidate()
    {
        m_routine?.Reset(delay: new WaitForSeconds(m_delay));
    }

    private void Awake()
    {
        m_routine = new Routine(this, SetOverride, new WaitForSeconds(m_delay));
    }

    private void OnEnable()
    {
        // Captured before the override is set, so OnDisable can put back whatever crosshair was
        // active when this component was enabled.
        m_original = m_weapon.CrosshairPrefab;

        if (m_delay > 0)
        {
            m_routine.Restart();
        }
        else
        {
            SetOverride();
        }
    }

    private void OnDisable()
    {
        m_routine.Stop();
        m_weapon.CrosshairPrefab = m_original;
    }

    private void SetOverride()
    {
        m_weapon.CrosshairPrefab = m_override;
    }
}
