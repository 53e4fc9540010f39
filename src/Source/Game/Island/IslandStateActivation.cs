/*
 * Switches listed objects on and off so that only the objects paired with the island's current
 * state stay active. One static handler on Island.StateInitOrChanged refreshes every tracked
 * instance. Each instance also refreshes itself when it is enabled. If no entry matches the
 * current state, the state is treated as null, so only entries whose state is null stay active.
 * The static scratch collections are shared by all instances.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class IslandStateActivation : TrackingBehaviour<IslandStateActivation>
{
    [Tooltip("States in which are objects active.")]
    [ReorderableList(Draggable = false, SingleLine = true, AllowSelection = false)]
    public Item[] States = EmptyArray<Item>.Value;

    [System.Serializable]
    public struct Item
    {
        public IslandState State;
        [NotNull]
        public UnityEngine.Object Object;
    }

    /// <summary>
    /// Cached once, so the same delegate instance is added to and removed from the event.
    /// </summary>
    private static System.Action<Island> m_onStateChanged = OnStateChanged;

    private static HashSet<UnityEngine.Object> m_tmpActiveObjects = new HashSet<UnityEngine.Object>();

    private static List<IslandStateActivation> m_tmpComponents = new List<IslandStateActivation>();

    public bool HasState(IslandState islandState, UnityEngine.Object obj)
    {
        foreach (var item in States)
        {
            if (item.State == islandState && item.Object == obj)
            {
                return true;
            }
        }

        return false;
    }

    protected override void OnEnable()
    {
        // The count is read before base.OnEnable here and after base.OnDisable below, so the
        // subscription is meant to pair with the tracked count rising from zero and falling back
        // to zero.
        if (Instances.Count == 0)
        {
            Island.StateInitOrChanged += m_onStateChanged;
        }

        base.OnEnable();

        UpdateObjects(Island.CurrentState);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (Instances.Count == 0)
        {
            Island.StateInitOrChanged -= m_onStateChanged;
        }
    }

    private static void OnStateChanged(Island island)
    {
        var state = island.State;

        // The tracked instances are copied into a scratch list, and the loop runs over that copy
        // instead of the live Instances collection.
        using var tempItems = m_tmpComponents.Temporary();

        m_tmpComponents.AddRange(Instances.GetEnumerator());

        foreach (var instance in m_tmpComponents)
        {
            instance.UpdateObjects(state);
        }
    }

    private bool IsAnyActive(IslandState islandState)
    {
        foreach (var state in States)
        {
            if (state.State == islandState)
            {
                return true;
            }
        }

        return false;
    }

    private void UpdateObjects(IslandState islandState)
    {
        if (States == null || States.Length == 0)
        {
            return;
        }

        // Example: States holds {A: door, null: rubble} and the current state B matches no entry,
        // so islandState becomes null and only the rubble stays active.
        if (!IsAnyActive(islandState))
        {
            islandState = null;
        }

        m_tmpActiveObjects.Clear();

        // An object listed under several states stays active if any one of its entries matches,
        // because activity is decided by set membership and not by the last entry seen.
        foreach (var state in States)
        {
            if (state.State == islandState && state.Object != null)
            {
                m_tmpActiveObjects.Add(state.Object);
            }
        }

        foreach (var state in States)
        {
            if (state.Object != null)
            {
                state.Object.SetActive(m_tmpActiveObjects.Contains(state.Object));
            }
        }

        // Cleared again so the shared static set keeps no object references between calls.
        m_tmpActiveObjects.Clear();
    }
}
