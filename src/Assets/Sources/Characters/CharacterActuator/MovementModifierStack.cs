/*
 * Combines the stats of registered modifiers into one value by multiplying their factors and
 * requiring all of them to allow jumping. Registering, unregistering or MarkDirty only sets a
 * flag, and the next read of Stats recomputes from Default.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovementModifierStack : MonoBehaviour
{
    private List<MovementModifier> m_stack = new List<MovementModifier>(4);
    private bool m_dirty;

    private MovementStats m_stats = MovementStats.Default;

    public MovementStats Stats
    {
        get
        {
            // Recomputation is lazy, so many dirty marks in a frame cost one refresh.
            if (m_dirty)
                Refresh();

            return m_stats;
        }
    }

    public void Register(MovementModifier stats)
    {
        // Duplicates are kept: a modifier registered twice applies twice until each copy is
        // unregistered.
        m_stack.Add(stats);
        m_dirty = true;
    }

    public void Unregister(MovementModifier stats)
    {
        if (m_stack.Remove(stats))
            m_dirty = true;
    }

    public void Refresh()
    {
        // Starting from Default makes an empty stack yield Default.
        m_stats = MovementStats.Default;
        foreach (var modifier in m_stack)
        {
            m_stats.Aggregate(modifier.Stats);
        }
        m_dirty = false;
    }

    public void MarkDirty()
    {
        m_dirty = true;
    }
}

[System.Serializable]
public struct MovementStats
{
    /// <summary>
    /// All factors are 1 and jumping is allowed, which leaves other stats unchanged when
    /// aggregated.
    /// </summary>
    public static readonly MovementStats Default = new MovementStats
    {
        RunModifier = 1,
        CrouchModifier = 1,
        SprintModifier = 1,
        SprintStaminaDrain = 1,
        CanJump = true
    };

    public float RunModifier;
    public float CrouchModifier;
    public float SprintModifier;
    public float SprintStaminaDrain;
    public bool CanJump;

    public void Aggregate(in MovementStats other)
    {
        // Factors multiply: a run factor of 1.2 with 0.5 gives 0.6, and any modifier with CanJump
        // false disables jumping.
        RunModifier *= other.RunModifier;
        CrouchModifier *= other.CrouchModifier;
        SprintModifier *= other.SprintModifier;
        SprintStaminaDrain *= other.SprintStaminaDrain;
        CanJump = CanJump && other.CanJump;
    }
}
