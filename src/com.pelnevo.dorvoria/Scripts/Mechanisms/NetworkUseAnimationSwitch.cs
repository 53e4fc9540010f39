using UnityEngine;
using UnityEngine.Playables;

public class NetworkUseAnimationSwitch : PlayableNotify, IPersistentBehaviourPostLoad
{
	[NotNull] [SerializeField] private NetworkUseAnimation m_useAnimation;
	[SerializeField] private Behaviour m_opened;
	[SerializeField] private Behaviour m_closed;

	// Start is called before the first frame update
	private void Start()
	{
		UpdateState();
	}

	public override void OnNotify(Playable origin, INotification notification, object context)
	{
		UpdateState();
	}

	void IPersistentBehaviourPostLoad.PostLoad()
	{
		UpdateState();
	}
	
	protected void UpdateState()
	{
		if (m_opened != null)
		{
			// activate when animation is fully open
			m_opened.enabled = m_useAnimation.TargetState && m_useAnimation.CurrentState;
		}
		
		if (m_closed != null)
		{
			// activate when animation is fully closed
			m_closed.enabled = !m_useAnimation.TargetState && !m_useAnimation.CurrentState;
		}
	}
}
