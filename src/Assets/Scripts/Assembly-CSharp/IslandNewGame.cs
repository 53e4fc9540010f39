/*
 * Invokes the new-game event on the server at Start, unless PostLoad has already marked this
 * object as loaded from a save.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class IslandNewGame : MonoBehaviour, IPersistentBehaviourPostLoad
{
	[SerializeField]
	private UnityEvent m_onNewGame;

	private bool m_wasLoaded;

	private void Start()
	{
		if (!m_wasLoaded && NetworkServer.active)
		{
			Debug.Log("Running new game");
			m_onNewGame.Invoke();
		}
	}

	public void PostLoad()
	{
		m_wasLoaded = true;
	}
}
