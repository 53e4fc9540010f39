/*
 * Forwards use requests to an action resolved through a UseActionReference, reports that action's
 * state, and fires a local event when the action succeeds. If the rpc event has persistent
 * listeners, a handler stays subscribed to the resolved action's RpcEvent while the component is
 * enabled and is removed on disable.
 */
using System;
using Internals;
using UnityEngine;
using UnityEngine.Events;

public class ProxyUseComponent : MonoBehaviour, IUseComponent
{
	[SerializeField] private UseActionReference m_action;

	[Space]
	[SerializeField] private GameObject m_highlight;

	[Space]
	[Tooltip("Local action invoked after successful use")]
	[SerializeField] private GameObjectEvent m_localUseEvent;
	
	[Space]
	[Tooltip("Action invoked on all clients after successful use on server")]
	[SerializeField] private UnityEvent m_rpcEvent;

	private UseActionList.Element m_subscribedRpc;
	private EventHandler<UseActionList.Element> m_rpcHandler;

	public ref UseActionReference Action => ref m_action;
	public GameObject Highlight { get => m_highlight != null ? m_highlight : gameObject; set => m_highlight = value; }

	private void Awake()
	{
		// The handler is created only when persistent calls exist at Awake, so listeners added
		// only at runtime never cause a subscription.
		if(m_rpcEvent.GetPersistentEventCount() > 0)
			m_rpcHandler = x => m_rpcEvent.Invoke();
	}

	private void OnEnable()
	{
		// The resolved element is kept so that OnDisable unsubscribes from the same action it
		// subscribed to.
		if (m_rpcHandler != null && m_action.TryGetAction(out m_subscribedRpc))
			m_subscribedRpc.RpcEvent += m_rpcHandler;
	}
	
	private void OnDisable()
	{
		if (m_subscribedRpc.IsValid)
		{
			m_subscribedRpc.RpcEvent -= m_rpcHandler;
			m_subscribedRpc = default;
		}
	}

	public UseState GetState(GameObject user)
	{
		// A reference that cannot be resolved reports Disabled instead of failing.
		if (!m_action.TryGetAction(out var action))
			return UseState.Disabled;
		
		return action.GetState(user);
	}

	public void Use(GameObject user)
	{
		if (m_action.TryGetAction(out var action))
		{
			// The local event fires only when the action reports success, and it receives the user
			// who triggered it.
			if(action.Use(user))
				m_localUseEvent.Invoke(user);
		}
	}

	#region Editor
	[ContextMenu("Move Local to Rpc")]
	private void MoveLocalToRpc()
	{
		var localEvents = m_localUseEvent.GetPersistentCalls();
		var rpcEvents = m_rpcEvent.GetPersistentCalls();
		
		foreach(var call in localEvents)
			rpcEvents.Add(call);
		
		localEvents.Clear();
	}
	
	[ContextMenu("Move Rpc to Local")]
	private void MoveRpcToLocal()
	{
		var localEvents = m_localUseEvent.GetPersistentCalls();
		var rpcEvents = m_rpcEvent.GetPersistentCalls();
		
		foreach(var call in rpcEvents)
			localEvents.Add(call);
		
		rpcEvents.Clear();
	}
	
	#endregion
}
