/*
 * Fires one pair of inspector events by whether the parent TrainCoreAccess reports its runtime
 * claimable: the Init pair once in Start, then the other pair whenever Update sees that state
 * change. With no parent TrainCoreAccess the core counts as locked.
 */
using UnityEngine;
using UnityEngine.Events;

public class TrainCoreEvent : MonoBehaviour
{
	[SerializeField]
	private UnityEvent m_opened;

	[SerializeField]
	private UnityEvent m_locked;

	[SerializeField]
	private UnityEvent m_openedInit;

	[SerializeField]
	private UnityEvent m_lockedInit;

	private TrainCoreAccess m_coreAccess;

	/// <summary>
	/// Last seen claimable state. Start seeds it, so Update fires only on a real change and not on
	/// the first frame.
	/// </summary>
	private bool m_isOpen;

	public bool IsClaimable
	{
		get
		{
			if (!(m_coreAccess != null))
			{
				return false;
			}
			return m_coreAccess.Runtime.IsClaimable;
		}
	}

	private void Awake()
	{
		m_coreAccess = GetComponentInParent<TrainCoreAccess>();
	}

	private void Start()
	{
		m_isOpen = IsClaimable;
		RaiseEvent(m_openedInit, m_lockedInit);
	}

	private void Update()
	{
		bool isClaimable = IsClaimable;
		if (m_isOpen != isClaimable)
		{
			m_isOpen = isClaimable;
			RaiseEvent(m_opened, m_locked);
		}
	}

	private void RaiseEvent(UnityEvent opened, UnityEvent locked)
	{
		// Picks by m_isOpen, so callers must update it before calling.
		UnityEvent obj = (m_isOpen ? opened : locked);
		obj.Invoke();
	}
}
