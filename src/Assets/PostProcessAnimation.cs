/*
 * Sets the URP Volume's blend weight to the animated float; Reset picks up a Volume on the same
 * object.
 */
using UnityEngine;
using Rock.Animation;
using UnityEngine.Rendering;

public class PostProcessAnimation : FloatAnimationBase
{
    [NotNull]
    [SerializeField] private Volume m_urpVolume = null;

    private void Reset()
    {
        TryGetComponent(out m_urpVolume);
    }

    protected override void ValueUpdated(float value)
    {
        m_urpVolume.weight = value;
    }
}
