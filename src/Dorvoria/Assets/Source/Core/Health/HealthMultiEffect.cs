/*
 * Activates one group of objects, chosen by which threshold band a Health's level falls into. The
 * groups must be sorted by ascending Threshold, and the class is its own comparer so Sort can
 * order them in the editor. On enable and on start every group is reset and only the active one is
 * switched on. Later health changes recompute the group and swap only when its index changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HealthMultiEffect : MonoBehaviour, IComparer<HealthMultiEffect.Group>
{
    [SerializeField, NotNull, Tooltip("Health component of the object")]
    private Health m_health;
    [SerializeField]
    private Group[] m_groups = EmptyArray<Group>.Value;
    /// <summary>
    /// Index of the group that is switched on; ReactivateGroups sets it and UpdateActiveGroup keeps
    /// it in step.
    /// </summary>
    private int m_activeGroupIndex;
    private EventSubscriber<HealthChangedEvent> m_healthChanged;

    [Validate("Elements must be unique and sorted by Threshold (use Sort button in inspector)")]
    protected bool ValidateElementsSortedAndUnique => m_groups.IsSorted(this, false, true);

    private void Awake()
    {
        m_healthChanged.Init(m_health.Events, OnHealthChanged);
    }

    private void OnEnable()
    {
        ReactivateGroups();
        m_healthChanged.Subscribe();
    }

    private void OnDisable()
    {
        m_healthChanged.Unsubscribe();
    }

    private void Start()
    {
        ReactivateGroups();
    }

    [Button(ButtonFlags.MainButton | ButtonFlags.EditMode)]
    public void Sort()
    {
        Array.Sort(m_groups, this);
    }

    private void OnHealthChanged(HealthChangedEvent args)
    {
        UpdateActiveGroup();
    }

    /// <summary>
    /// Returns the first group whose threshold is at or above the level, e.g. thresholds 0.3, 0.7,
    /// 1.0 with level 0.5 give 1. A level above every threshold falls back to the last group. The
    /// result depends on the ascending order.
    /// </summary>
    [Display("ActiveGroup")]
    public int CalculateActiveGroup()
    {
        float level = m_health.Level;
        for (int i = 0; i < m_groups.Length; i++)
        {
            if (level <= m_groups[i].Threshold)
                return i;
        }
        return m_groups.Length - 1;
    }

    private void UpdateActiveGroup()
    {
        int calculatedGroup = CalculateActiveGroup();
        if (m_activeGroupIndex != calculatedGroup)
        {
            // The old group is switched off before the new one is switched on, so objects shared
            // by both groups end up active.
            ActivateGroup(m_activeGroupIndex, activate: false);
            m_activeGroupIndex = calculatedGroup;
            ActivateGroup(m_activeGroupIndex, activate: true);
        }
    }

    private void ReactivateGroups()
    {
        // Every other group is deactivated first, which clears whatever state was left from before
        // the component was disabled.
        m_activeGroupIndex = CalculateActiveGroup();
        for (int i = 0; i < m_groups.Length; i++)
        {
            if (i != m_activeGroupIndex)
                ActivateGroup(i, false);
        }
        ActivateGroup(m_activeGroupIndex, true);
    }

    private void ActivateGroup(int elementIndex, bool activate)
    {
        UnityEngine.Extensions.SetActive(m_groups.At(elementIndex).Objects.OrEmpty(), activate);
    }

    int IComparer<Group>.Compare(Group x, Group y)
    {
        return x.Threshold.CompareTo(y.Threshold);
    }

    [Serializable]
    public struct Group
    {
        [Range(0, 1), Tooltip("Health threshold")]
        public float Threshold;

        [Tooltip("Objects active when health is on this threshold or lower, but not below other threshold")]
        public UnityEngine.Object[] Objects;
    }
}
