using System;
using UnityEngine;
using NotNull = JetBrains.Annotations.NotNullAttribute;

/// <summary>
/// Debug script. Allows to quickly switch between specific teams on this object.
/// </summary>
public class DebugTeamSwitcher : MonoBehaviour
{
    /// <summary>
    /// We need a reference to team so we can change it to test it with other scripts.
    /// </summary>
    [@NotNull]
    [SerializeField]
    private Team m_team;

    [SerializeField] private Entry[] m_sequence = EmptyArray<Entry>.Value;

    [Serializable]
    private struct Entry
    {
        public TeamId Team;
        public float Duration;

        public Entry(TeamId id, float duration)
        {
            Team = id;
            Duration = duration;
        }
    }

    private float m_time;
    private int m_index;

    private void Reset()
    {
        InitializeIfEmpty();
    }

    private void OnEnable()
    {
        InitializeIfEmpty();

        m_team.SetTeam(m_sequence[m_index].Team, false);
    }

    private void Update()
    {
        m_time += Time.deltaTime;
        while (m_time >= m_sequence[m_index].Duration)
        {
            m_time -= m_sequence[m_index].Duration;
            m_index = (m_index + 1) % m_sequence.Length;

            m_team.SetTeam(m_sequence[m_index].Team, false);
        }
    }

    private void InitializeIfEmpty()
    {
        if (m_sequence.Length == 0)
        {
            m_sequence = new Entry[] { new Entry(TeamId.Cog, 5),  new Entry(TeamId.None, 5)};
        }
    }
}
