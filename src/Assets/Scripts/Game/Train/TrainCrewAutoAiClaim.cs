using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Component for auto claiming drillship if player crew wasn't specified.
/// </summary>
public class TrainCrewAutoAiClaim : MonoBehaviour
{
	[NotNull, SerializeField]
	private TrainCrew m_crew;

	private void Reset()
	{
		TryGetComponent(out m_crew);
	}

	private void OnEnable()
	{
		StartCoroutine(ClaimSoon());
	}

	private IEnumerator ClaimSoon()
	{
		yield return Yield.WaitForSecond;
		if (NetworkServer.active && !m_crew.IsClaimed)
		{
			m_crew.ClaimByCogs();
		}
	}
}
