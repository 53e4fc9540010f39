/*
 * Password prompt shown before joining a protected server. Each frame it hashes the typed text and
 * compares it with Data.PasswordHash to update the match indicators. Submitting or calling
 * JoinGame starts the game with the typed password on a match. Otherwise it shows the error marker
 * and refocuses the field.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class JoinGamePasswordUi : MonoBehaviour
{
    [NotNull]
	[SerializeField]
	private TMP_InputField m_input;

	[NotNull]
	[SerializeField]
	private GameObject m_passwordCorrect;

	[NotNull]
	[SerializeField]
	private GameObject m_passwordIncorrect;

	public JoinGameData Data;

	private bool m_isCorrect;

	private void Awake()
	{
		m_input.onSubmit.AddListener(OnSubmit);
	}

	private void OnEnable()
	{
		m_input.text = string.Empty;
		StartCoroutine(Focus());
	}

	private void Update()
	{
		UpdatePasswordState();
	}

	private IEnumerator Focus()
	{
		// Focus is deferred by one frame after the prompt is enabled.
		yield return null;
		m_input.ActivateInputField();
	}

	private void UpdatePasswordState()
	{
		m_isCorrect = NetworkUtils.CreateHash(m_input.text) == Data.PasswordHash;
		m_passwordCorrect.gameObject.SetActive(m_isCorrect);
		// The error marker is cleared only on a match, so it stays visible after a failed submit
		// until the text is correct.
		if(m_isCorrect)
			m_passwordIncorrect.gameObject.SetActive(false);
	}

	private void OnSubmit(string arg0)
	{
		UpdatePasswordState();
		JoinGame();
	}

	public void JoinGame()
	{
		if(m_isCorrect)
		{
			Data.Password = m_input.text;
			StartMultiplayer.JoinGame(Data);
		}
		else
		{
			m_passwordIncorrect.gameObject.SetActive(true);
			m_input.ActivateInputField();
		}
	}
}
