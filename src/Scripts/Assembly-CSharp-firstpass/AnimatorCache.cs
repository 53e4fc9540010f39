/*
 * Holds a list of animators together with parameter info that maps each parameter hash to a
 * bitmask of the animators declaring it. SetAnimators fills both and must come before any setter.
 * The bulk setters refresh a mask of active and enabled animators at most once per frame, then
 * intersect it with the parameter's mask and write only to matching animators. This skips
 * animators whose controller lacks the parameter. The per-animator overloads check the same
 * parameter bitmask for a single animator and report whether they wrote. Because this is a struct,
 * a copy keeps its own mask and frame index.
 */
using System;
using UnityEngine;

public struct AnimatorCache
{
    private ArrayList<Animator> m_animators;
    private AnimatorParameterInfo m_parameters;
    /// <summary>
    /// Bit i is set when animator i was active and enabled at the last refresh.
    /// </summary>
    private int m_mask;
    /// <summary>
    /// The frame of the last refresh; it lets repeated setter calls within one frame skip the
    /// activity scan.
    /// </summary>
    private int m_maskUpdateFrameIndex;

    public int Mask => m_mask;

    public int Count => m_animators.Count;

    /// <summary>
    /// The slice is limited to Count because the backing array may be longer than the list.
    /// </summary>
    public ArraySlice<Animator> Animators => new ArraySlice<Animator>(m_animators.Data, 0, m_animators.Count);

    public Animator this[int index] => m_animators[index];

    public void SetTrigger(int parameterHash)
    {
        UpdateMask();

        // All work is skipped when no animator is active.
        if (m_mask > 0)
        {
            // For example, with animators 0, 1 and 2 active (0b111) and a parameter declared only
            // by 0 and 2 (0b101), the result 0b101 writes to animators 0 and 2.
            int mask = m_mask & m_parameters.GetMask(parameterHash);

            for (int i = 0; i < m_animators.Count; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    m_animators[i].SetTrigger(parameterHash);
                }
            }
        }
    }

    public void SetBool(int parameterHash, bool value)
    {
        UpdateMask();

        if (m_mask > 0)
        {
            int mask = m_mask & m_parameters.GetMask(parameterHash);

            for (int i = 0; i < m_animators.Count; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    m_animators[i].SetBool(parameterHash, value);
                }
            }
        }
    }

    public void SetFloat(int parameterHash, float value)
    {
        UpdateMask();

        if (m_mask > 0)
        {
            int mask = m_mask & m_parameters.GetMask(parameterHash);

            for (int i = 0; i < m_animators.Count; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    m_animators[i].SetFloat(parameterHash, value);
                }
            }
        }
    }

    public void SetInteger(int parameterHash, int value)
    {
        UpdateMask();

        if (m_mask > 0)
        {
            int mask = m_mask & m_parameters.GetMask(parameterHash);

            for (int i = 0; i < m_animators.Count; ++i)
            {
                if ((mask & (1 << i)) != 0)
                {
                    m_animators[i].SetInteger(parameterHash, value);
                }
            }
        }
    }

    public bool HasParameter(Animator animator, int parameterHash)
    {
        // The search is limited to Count so entries past the end are ignored; an animator not in
        // the cache yields false.
        int animatorIndex = Array.IndexOf(m_animators.Data, animator, 0, m_animators.Count);
        return animatorIndex >= 0 && HasParameter(animatorIndex, parameterHash);
    }

    public bool HasParameter(int animatorIndex, int parameterHash)
    {
        // Unlike the bulk setters, this check ignores whether the animator is currently active.
        return (m_parameters.GetMask(parameterHash) & (1 << animatorIndex)) != 0;
    }

    public bool SetTrigger(Animator animator, int parameterHash)
    {
        if (HasParameter(animator, parameterHash))
        {
            animator.SetTrigger(parameterHash);
            return true;
        }

        return false;
    }

    public bool SetBool(Animator animator, int parameterHash, bool value)
    {
        if (HasParameter(animator, parameterHash))
        {
            animator.SetBool(parameterHash, value);
            return true;
        }

        return false;
    }

    public bool SetFloat(Animator animator, int parameterHash, float value)
    {
        if (HasParameter(animator, parameterHash))
        {
            animator.SetFloat(parameterHash, value);
            return true;
        }

        return false;
    }

    public bool SetInteger(Animator animator, int parameterHash, int value)
    {
        if (HasParameter(animator, parameterHash))
        {
            animator.SetInteger(parameterHash, value);
            return true;
        }

        return false;
    }

    public void SetAnimators(ArrayReader<Animator> animators, int count)
    {
        // When both the new list and the old one are empty, nothing is allocated or rebuilt; the
        // mask is still refreshed.
        if (count > 0 || m_animators.Count > 0)
        {
            // Storage is created lazily on the first non-empty call.
            if (m_animators.Data == null)
            {
                m_animators = new ArrayList<Animator>(count);
                m_parameters = new AnimatorParameterInfo(count, 32);
            }

            m_animators.Clear();
            for (int i = 0; i < count; ++i)
            {
                m_animators.Add(animators[i]);
            }

            // Parameter info is rebuilt from the new list; it throws when there are more than 32
            // animators.
            m_parameters.Update(m_animators.Data, m_animators.Count);
        }

        // The refresh is forced so the mask matches the new list even when the frame has not
        // changed.
        UpdateMask(true);
    }

    private void UpdateMask(bool force = false)
    {
        int frameIndex = Time.frameCount;

        if (force || m_maskUpdateFrameIndex != frameIndex)
        {
            m_maskUpdateFrameIndex = frameIndex;
            m_mask = 0;

            for (int i = 0; i < m_animators.Count; ++i)
            {
                if (m_animators[i].isActiveAndEnabled)
                {
                    m_mask |= (1 << i);
                }
            }
        }
    }
}
