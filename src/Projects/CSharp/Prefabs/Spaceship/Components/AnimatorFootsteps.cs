using UnityEngine;

/// <summary>
/// Raises <see cref="GameEvents{TEvent}"/> and <see cref="GameWorldBroadcaster"/> events on animation 'OnAnimatorFoot'.
/// To use this Behaviour, animation must have event named 'OnAnimatorFoot'.
/// Animator needs not to have assigned animator controller.
/// </summary>
/// <remarks>Must be true: Root animation or actual only feet animation is animated. In case of placing feet at different
/// time, never press feet at once or never left feet at once.</remarks>
public class AnimatorFootsteps : MonoBehaviour
{
    #region Fields

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;

    private EventInstance<FootstepEvent> m_event;

    #endregion

    [HelpBox(MessageType = HelpBoxMessageType.Info)]
    private string Help => "Add animation events 'OnAnimatorFoot'\r\nInt parameter represents foot index.\r\nLeft foot index is 0. Right foot index is 1.";

    [Validate("Required component Animator not found!")]
    private bool ValidateAnimator => TryGetComponent<Animator>(out _);

    private void Reset()
    {
        m_events = GetComponentInParent<GameObjectEvents>();
    }
    
    private void Awake()
    {
        m_event = m_events.GetEvent<FootstepEvent>();
    }

    public void OnAnimatorFoot(int footIndex)
    {
	    FootstepEvent eventArgs;
	    eventArgs.FootIndex = footIndex;

	    m_event.Raise(ref eventArgs);
    }
}
