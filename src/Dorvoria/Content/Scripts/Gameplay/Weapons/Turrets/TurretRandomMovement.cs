/*
 * Sweeps the yaw and pitch of every listed turret back and forth at random. Each Update keeps only
 * the sign of a Perlin noise sample per axis and adds rotation speed × speed multiplier × that
 * sign × frame time to each turret's YawPitch. With m_controlTurretActivation set, the turrets are
 * switched off while this component is enabled and back on when it is disabled.
 */
using Unity.Mathematics;
using UnityEngine;

/// <summary>
///     alters the rotation of controlled turret gun pitch and yaw using perlin noise
/// </summary>
public class TurretRandomMovement : MonoBehaviour
{
    public static readonly string TurretsName = nameof(m_turrets);
    [NotNull, SerializeField] Turret[] m_turrets = EmptyArray<Turret>.Value;
    [SerializeField] Vector2 m_frequency = Vector2.one;
    [SerializeField] Vector2 m_speedMultiplier = Vector2.one;

    [SerializeField] //!< controls the turret activation
    bool m_controlTurretActivation;

    [Validate("There must be at least one turret")]
    protected bool ValidateTurrets
    {
        get
        {
            return m_turrets.Length != 0;
        }
    }

    void OnEnable()
    {
        EnableTurrets(false);
    }

    void OnDisable()
    {
        EnableTurrets(true);
    }

    void Update()
    {
        // The hash code seeds the noise per instance. The two axes sample different coordinates,
        // (time·fx, seed) and (seed, time·fy), so yaw and pitch flip direction independently.
        int seed = GetHashCode();
        float time = Time.time;
        Vector2 next = new Vector2(
            noise.cnoise(new float2(time * m_frequency.x, seed)) > 0 ? 1 : -1,
            noise.cnoise(new float2(seed, time * m_frequency.y)) > 0 ? 1 : -1);

        foreach (var turret in m_turrets)
        {
            turret.YawPitch += turret.RotationSpeed * m_speedMultiplier * next * Time.deltaTime;
        }
    }

    void EnableTurrets(bool enable)
    {
        if (m_controlTurretActivation)
        {
            foreach (var turret in m_turrets)
                turret.enabled = enable;
        }
    }
}
