using UnityEngine;

/// <summary>
/// Reward the close call achievement.
/// </summary>
public class CloseCallAchievement : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Train m_train;

    [Tooltip("The allowed remaining time before the drillship would get destroyed to get the achievement")]
    [SerializeField] private float m_timeBeforeBeingHit = 20f;

    private void OnEnable()
    {
        LandingSite landingSite = m_train.Location;

        if(landingSite == null)
        {
            return;
        }

        Zone zone = Zone.GetPrimaryZone(landingSite.transform.position);
        int layer = (zone != null) ? zone.LayerMask.value : Layers.GetMask(Layers.MainZone);

        float blastInMilliseconds = float.MaxValue;

        // Look for blasts affecting our landing site...
        foreach (BlastWave blastWave in TrackingBehaviour<BlastWave>.Instances)
        {
            if ((Layers.GetMask(blastWave.gameObject.layer) & layer) != 0)
            {
                blastInMilliseconds = Mathf.Min(GetTimeTillBlastStarts(blastWave) + blastWave.GetHitTime(landingSite.transform.position), blastInMilliseconds);
            }
        }

        float timeTillExposed;

        // Close call can only be achieved when the train is in underground mode, and if we were hit
        // (i.e. when the blast is scheduled or active)
        if (TryGetTimeTillSafe(out timeTillExposed))
        {
            if (timeTillExposed > blastInMilliseconds)
            {
                return;
            }

            // Check if close remaining time
            if (blastInMilliseconds - timeTillExposed <= m_timeBeforeBeingHit)
            {
                Achievements.CloseCall.SetCompletedForAll();
            }
        }
    }

    /// <summary>
    /// Get time in seconds before the blast wave hits the train
    /// </summary>
    /// <returns>0 is the blastwave is currently hitting the train, positive number if it is on going and is waiting to hit</returns>
    public float GetTimeTillBlastStarts(BlastWave wave)
    {
        if (Island.CurrentState == wave.IslandState)
        {
            // Already hit
            return -Island.Current.StateElapsedTime;
        }
        else
        {
            return Island.Current.GetDeltaTime(Island.CurrentState, wave.IslandState) - Island.Current.StateElapsedTime;
        }
    }

    /// <summary>
    /// Get time in seconds before the train is considered underground by the upgrade.
    /// </summary>
    private bool TryGetTimeTillSafe(out float time)
    {
        if (m_train == null || m_train.State != TrainState.Underground)
        {
            time = 0f;
            return false;
        }

        time = (m_train.Length + m_train.Wagons.Definition.SafetyDistance - m_train.Position) / m_train.Speed;

        return time > 0f;
    }
}
