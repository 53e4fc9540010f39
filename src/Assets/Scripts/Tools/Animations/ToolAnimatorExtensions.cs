/*
 * Collects the user, hands and tool animators into one ordered list and passes it to an
 * AnimatorCache.
 */
using UnityEngine;

public static class ToolAnimatorExtensions {
    /// <summary>
    /// This one static buffer is reused across all calls and grows as needed, so its contents are
    /// valid only during a single call.
    /// </summary>
    private static Animator[] m_tmpAnimators = new Animator[8];
    public static void SetAnimators(this ref AnimatorCache cache,
        Animator userAnimator, ArrayReader<Animator> additionalUserAnimators,
        Animator handsAnimator, ArrayReader<Animator> additionalHandsAnimators,
        ArrayReader<Animator> toolAnimators
        ) {
        
        // The extra 2 leaves room for the user and hands animators. For example, 1 additional
        // user, 2 additional hands and 3 tool animators need 8 slots.
        ArrayHelper.EnsureCapacity(ref m_tmpAnimators, additionalUserAnimators.Count + additionalHandsAnimators.Count + toolAnimators.Count + 2);
        using var array = m_tmpAnimators.Temporary();
        int c = 0;
        if (userAnimator != null)
            m_tmpAnimators[c++] = userAnimator;
        for(int i = 0; i < additionalUserAnimators.Count; i++)
            m_tmpAnimators[c++] = additionalUserAnimators[i];
        if (handsAnimator != null)
            m_tmpAnimators[c++] = handsAnimator;
        for(int i = 0; i < additionalHandsAnimators.Count; i++)
            m_tmpAnimators[c++] = additionalHandsAnimators[i];
        for(int i = 0; i < toolAnimators.Count; i++)
            m_tmpAnimators[c++] = toolAnimators[i];
        // Only the first c entries are passed, so leftover entries from earlier calls are ignored.
        // The order is user, additional user, hands, additional hands, then tool animators.
        cache.SetAnimators(m_tmpAnimators, c);
    }
}
