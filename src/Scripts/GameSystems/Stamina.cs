/*
 * Keeps stamina as a 0 to 1 fraction of a maximum. Simulate refills it over time.
 */
using UnityEngine;

/// <summary>Stamina level, sort of resource</summary>
public class Stamina : MonoBehaviour {
    [SerializeField]
    [Tooltip("Stamina level")]
    private float m_level = 1f;

    [SerializeField]
    [Tooltip("Maximum stamina")]
    private float m_maxStamina = 100f;

    [SerializeField]
    [Tooltip("Stamina recharge per second")]
    private float m_recharge = 20f;

    public float MaxStamina {
        get => m_maxStamina;
        set => m_maxStamina = value;
    }

    public float Level {
        get => m_level;
        set => m_level = value;
    }

    /// <summary>
    /// For example, with a level of 0.5 and a maximum of 100 this reads 50. Setting 150 clamps the
    /// level to 1.
    /// </summary>
    public float CurrentStamina {
        get => m_maxStamina * m_level;
        set => m_level = Mathf.Clamp01(value / m_maxStamina);
    }

    public float Recharge {
        get => m_recharge;
        set => m_recharge = value;
    }

    /// <summary>
    /// Each call adds recharge / max * fixedDeltaTime to the level. With 20 / 100 and a 0.02 step,
    /// that is 0.004 per call, so an empty bar fills in 5 seconds when this is called once per
    /// fixed step.
    /// </summary>
    public void Simulate() => m_level = Mathf.Clamp01(m_level + m_recharge / m_maxStamina * Time.fixedDeltaTime);
}
