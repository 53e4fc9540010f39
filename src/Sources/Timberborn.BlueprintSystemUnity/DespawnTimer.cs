/*
 * Destroys its GameObject a set number of seconds after the component is enabled, but the
 * countdown runs only on an active network server, and a negative duration never despawns. The
 * elapsed time is saved and restored through the persistence interfaces, and state is saved only
 * while the component is enabled. A loaded object therefore keeps its remaining time instead of
 * restarting the countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class DespawnTimer : MonoBehaviour, IPersistentBehaviour<DataDespawnTimer>, IPersistentSaveCondition
{
    [SerializeField]
    [Tooltip("Duration in seconds after which is object destroyed")]
    private float m_duration = 5f;

    /// <summary>
    /// This is float.MaxValue while the component is disabled.
    /// </summary>
    private float m_startTime = float.MaxValue;

    [DisplayPlay(18)]
    public float DespawnIn => m_duration - (Time.time - m_startTime);

    public float ElapsedTime
    {
        get
        {
            return Time.time - m_startTime;
        }
        private set
        {
            // Moves the start time back so that Time.time minus it equals the given value.
            m_startTime = Time.time - value;
        }
    }

    private void OnEnable()
    {
        m_startTime = Time.time;
        StartDespawnRoutine();
    }

    private void OnDisable()
    {
        StopAllCoroutines();
        m_startTime = float.MaxValue;
    }

    private void StartDespawnRoutine()
    {
        if (NetworkServer.active && m_duration >= 0f)
        {
            float despawnTime = m_startTime + m_duration;
            // The delay is the time still remaining: a duration of 5 with 3 seconds already
            // elapsed waits 2 seconds.
            StartCoroutine(DespawnCoroutine(despawnTime - Time.time));
        }
    }

    private IEnumerator DespawnCoroutine(float despawnDelay)
    {
        yield return new WaitForSeconds(despawnDelay);
        Object.Destroy(base.gameObject);
    }

    bool IPersistentSaveCondition.ShouldSave()
    {
        return base.enabled;
    }

    void IPersistentBehaviourBase<DataDespawnTimer>.Save(DataDespawnTimer data)
    {
        data.ElapsedTime = ElapsedTime;
    }

    void IPersistentBehaviour<DataDespawnTimer>.Load(DataDespawnTimer data)
    {
        StopAllCoroutines();
        ElapsedTime = data.ElapsedTime;
        if (base.isActiveAndEnabled)
        {
            StartDespawnRoutine();
        }
        else
        {
            // Enabling runs OnEnable, which resets the start time to now and starts a full
            // countdown, so that coroutine is stopped and the loaded elapsed time is applied
            // again.
            base.enabled = true;
            StopAllCoroutines();
            ElapsedTime = data.ElapsedTime;
            if (base.isActiveAndEnabled)
            {
                StartDespawnRoutine();
            }
        }
    }
}
