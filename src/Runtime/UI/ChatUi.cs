/*
 * Chat window with two modes. In writing mode it shows the full history and the input field;
 * otherwise it shows recent messages that drop out m_duration seconds after arrival. While
 * enabled, it takes new messages from Chat.Added, plays a sound and queues each message with its
 * expiry time. LateUpdate handles Enter and Escape while writing and opens writing mode on the
 * chat action. It then prunes expired messages and refreshes the list for the current mode.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using System;
using System.Collections.Generic;

public class ChatUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private GameObject m_historyContainer;
    [NotNull]
    [SerializeField]
    private GameObject m_historyList;
    [NotNull]
    [SerializeField]
    private ChatItemUi m_historyTemplate;
    [NotNull]
    [SerializeField]
    private ScrollRect m_historyScroll;
    [NotNull]
    [SerializeField]
    private GameObject m_recentContainer;
    [NotNull]
    [SerializeField]
    private GameObject m_recentList;
    [NotNull]
    [SerializeField]
    private ChatItemUi m_recentTemplate;
    [NotNull]
    [SerializeField]
    private AudioSource m_audio;
    [NotNull]
    [SerializeField]
    private GameObject m_inputContainer;
    [NotNull]
    [SerializeField]
    private TMP_InputField m_input;
    [SerializeField]
    private float m_duration = 8f;
    [NotNull]
    [SerializeField]
    private InputComponent m_activateInput;
    [NotNull]
    [SerializeField]
    private InputComponent m_writeInput;
    [NotNull]
    [SerializeField]
    private InputActionReference m_chat;

    /// <summary>
    /// The message queue and the expiry queue are always enqueued and dequeued together, so the
    /// front of each refers to the same oldest message.
    /// </summary>
    private Queue<Chat.Element> m_recent = new Queue<Chat.Element>();
    private Queue<float> m_recentTime = new Queue<float>();   

    public bool IsWriting
    {
        // Writing mode is read back from whether the history container is active.
        get => m_historyContainer.activeInHierarchy;

        set
        {
            m_historyContainer.SetActive(value);
            m_inputContainer.SetActive(value);
            m_recentContainer.SetActive(!value);
            m_historyScroll.ScrollTo(Vector2.zero);
        }
    }

    private void Awake()
    {
        // The field's submit and end-edit events reach the same handlers that LateUpdate calls for
        // Enter and Escape.
        m_input.onSubmit.AddListener(OnSubmit);
        m_input.onEndEdit.AddListener(OnEndEdit);
    }

    private void OnEnable()
    {
        Chat.Added += OnAdded;
    }

    private void OnDisable()
    {
        Chat.Added -= OnAdded;
    }

    private void LateUpdate()
    {
        if (m_writeInput.HasInput)
        {
            if (Keyboard.current.enterKey.wasPressedThisFrame
                || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
            {
                OnSubmit(m_input.text);
            }
            
            if (Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                // Escape discards the typed text and leaves writing mode.
                OnEndEdit(string.Empty);
            }
        }
        else if (m_activateInput.HasInput && !m_writeInput.HasInput
            && m_chat.action.triggered)
        {
            // Opening writing mode focuses the field and starts it empty.
            IsWriting = true;
            m_input.ActivateInputField();
            m_input.Select();
            m_input.text = string.Empty;
        }

        // Expiry times are Time.time plus a fixed duration, so they are queued in rising order and
        // pruning can stop at the first unexpired entry. With an 8 s duration, a message at 10 s
        // drops out once the time passes 18 s.
        while (m_recentTime.Count > 0 && m_recentTime.Peek() < Time.time)
        {
            m_recentTime.Dequeue();
            m_recent.Dequeue();
        }

        if (IsWriting)
        {
            // Only the list for the current mode is refreshed, from its own template and source.
            m_historyList.Ensure(m_historyTemplate, this, Chat.History.GetEnumerator());
        }
        else
        {
            m_recentList.Ensure(m_recentTemplate, this, m_recent.GetEnumerator());
        }
    }

    private void OnSubmit(string text)
    {
        // Cancelled input and whitespace-only text are not sent; tabs become spaces before the
        // message is added locally and sent.
        if (!m_input.wasCanceled && !string.IsNullOrWhiteSpace(text))
        {
            text = text.Replace("\t", " ");
            Chat.Add(Player.Local.GetComponent<Player>().Name, text);
            ChatSync.Send(text);
        }

        // The field is cleared and writing mode closed whether or not anything was sent.
        m_input.text = string.Empty;
        IsWriting = false;
    }

    private void OnEndEdit(string text)
    {
        m_input.text = string.Empty;
        IsWriting = false;
    }

    private void OnAdded(Chat.Element data)
    {
        m_audio.Play();
        m_recent.Enqueue(data);
        m_recentTime.Enqueue(Time.time + m_duration);
    }

    [Button(ButtonFlags.PlayMode | ButtonFlags.Active)]
    private void Editor_TestAdd()
    {
        Chat.Add("Spectator", $"Hello, it's frame {Time.frameCount}");
    }
}
