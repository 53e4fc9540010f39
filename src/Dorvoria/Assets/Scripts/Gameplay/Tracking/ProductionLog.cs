/*
 * Keeps a short, time-ordered record of recipes produced by any Producer while this component is
 * enabled, so callers can ask whether a recipe was produced after a given time. Each event is
 * stamped with Time.time. Entries older than the configured window are dropped just before the
 * next one is appended.
 */
using System;
using UnityEngine;

public class ProductionLog : TrackingBehaviour<ProductionLog>
{
    [SerializeField, Tooltip("For how long the log should track production events into the past")]
    private float m_logDurationSeconds = 15f;

    private struct Entry
    {
        public Recipe Recipe;
        public float Time;
    }

    private ArrayQueue<Entry> m_recentlyProduced = new(256);
    private Action<RecipeProducedEvent> m_recipeProducedHandler;

    private void Awake()
    {
        // One cached delegate is added and removed, so enabling and disabling do not allocate a
        // new delegate each time.
        m_recipeProducedHandler = OnRecipeProduced;
    }

    protected override void OnEnable()
    {
        Producer.RecipeProduced += m_recipeProducedHandler;
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Producer.RecipeProduced -= m_recipeProducedHandler;
        m_recentlyProduced.Clear();
    }

    /// <summary>
    /// Checks whether recipe was produced in the last few seconds.
    /// </summary>
    public bool WasRecentlyProduced(Recipe recipe, float upUntilTime)
    {
        // Walks from newest to oldest and stops at the first entry at or before upUntilTime. For
        // example, entries at 10, 12 and 14 with upUntilTime 11 check only 14 and 12.
        for (int i = m_recentlyProduced.Count - 1; i >= 0; i--)
        {
            var entry = m_recentlyProduced[i];
            if (entry.Time <= upUntilTime)
            {
                return false;
            }
            if (entry.Recipe == recipe)
            {
                return true;
            }
        }
        return false;
    }

    private void OnRecipeProduced(RecipeProducedEvent evt)
    {
        var producedInPast = Time.time - m_logDurationSeconds;
        while (m_recentlyProduced.Count > 0 && m_recentlyProduced.Front.Time < producedInPast)
        {
            m_recentlyProduced.Dequeue();
        }

        var toEnqueue = new Entry()
        {
            Recipe = evt.Recipe,
            Time = Time.time
        };
        m_recentlyProduced.Enqueue(toEnqueue);
    }
}
