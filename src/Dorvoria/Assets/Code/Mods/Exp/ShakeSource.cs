using UnityEngine;

/// <summary>
/// Plays a <see cref="ShakeData"/> from its position: cameras with a <see cref="ShakeListener"/> nearby shake.
/// </summary>
public class ShakeSource : MonoBehaviour
{
    [SerializeField]
    private ShakeData m_shake;

    private float m_startTime = float.NegativeInfinity;

    public ShakeData Shake { get => m_shake; set => m_shake = value; }

    public bool IsPlaying => m_shake != null && Time.time - m_startTime < m_shake.Duration;

    public void Restart()
    {
        m_startTime = Time.time;
        ShakeRuntime.Add(this);
    }

    private void OnDisable()
    {
        ShakeRuntime.Remove(this);
    }

    /// <summary>
    /// Adds the shake felt at the position now; false when the shake is over.
    /// </summary>
    public bool Calculate(Vector3 position, ref Vector3 positionOffset, ref Vector3 rotationOffset)
    {
        if (!IsPlaying)
            return false;

        float time = Time.time - m_startTime;
        float weight = 1f - time / m_shake.Duration;
        if (m_shake.Range > 0)
            weight *= Mathf.Clamp01(1f - Vector3.Distance(position, transform.position) / m_shake.Range);

        float phase = time * m_shake.Frequency * 2f * Mathf.PI;
        var wave = new Vector3(Mathf.Sin(phase), Mathf.Sin(phase * 1.3f + 1f), Mathf.Sin(phase * 0.7f + 2f)) * weight;
        positionOffset += Vector3.Scale(m_shake.PositionAmplitude, wave);
        rotationOffset += Vector3.Scale(m_shake.RotationAmplitude, wave);
        return true;
    }
}
