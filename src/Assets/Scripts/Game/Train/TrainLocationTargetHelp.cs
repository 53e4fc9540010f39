/*
 * When enabled on the server, runs the help command of an IHelpProvider on the train's location,
 * or else on its target's owner.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Networking;

public class TrainLocationTargetHelp : MonoBehaviour
{
	private Train m_train;

	private void Awake()
	{
		// If no parent Train is found, OnEnable does nothing.
		m_train = GetComponentInParent<Train>();
	}

	private void OnEnable()
	{
		if (NetworkServer.active && m_train != null && TryGetHelpPage(m_train, out IHelpProvider page))
		{
			Help.RunCommandServer(page.HelpCommand);
		}
	}

	private static bool TryGetHelpPage(Train train, [NotNullWhen(true)] out IHelpProvider page)
	{
		// Location is checked first, so it wins when both provide help.
		if (train.Location != null && train.Location.TryGetComponent(out page))
		{
			return true;
		}

		if (train.Target != null && train.Target.Owner.TryGetComponent(out page))
		{
			return true;
		}

		page = null;
		return false;
	}
}
