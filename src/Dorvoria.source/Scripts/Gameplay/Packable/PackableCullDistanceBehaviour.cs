using UnityEngine;
using UnityEngine.Serialization;

public class PackableCullDistanceBehaviour : CullDistanceBehaviour
{
    [Validate("CulledBehaviour and CulledObjects should not contain Animator, it's handled separately")]
    protected bool ValidateAnimator => m_packable == null || m_packable.Animator == null ||
        (!ArrayHelper.Contains<Behaviour>(CulledBehaviour, m_packable.Animator) && !ArrayHelper.Contains<GameObject>(CulledObjects, m_packable.Animator.gameObject));

    [NotNull]
    [SerializeField]
    [FormerlySerializedAs("m_packableModule")]
    private Packable m_packable;

    private void Reset()
    {
        TryGetComponent(out m_packable);
    }

    protected override void Awake()
    {
        base.Awake();

        // We have to subscribe to state changed, since the animator may keep running even if out of distance.
        m_packable.StateChanged += OnStateChanged;
    }

    protected void OnDestroy()
    {
        m_packable.StateChanged -= OnStateChanged;
    }

    public override void SetInDistance(bool isVisible)
    {
        base.SetInDistance(isVisible);
        ActivateAnimator(isVisible);
    }

    private void OnStateChanged(bool targetStateChanged)
    {
        ActivateAnimator(IsVisible);
    }

    private void ActivateAnimator(bool isVisible)
    {
        // The animator needs to be enabled if we have close/open animation.
        m_packable.Animator.enabled = isVisible || (m_packable.CurrentState & (PackableState.Closing | PackableState.Opening)) != 0;
    }
}
