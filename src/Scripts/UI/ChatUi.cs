/*
 * Keeps a static chat history capped at 256 entries and raises an event for each added entry.
 * ChatItemUi renders one entry from its time, author and message. It uses the raw format when the
 * author is empty, as with system messages.
 */
using System;
using System.Collections.Generic;
using Rock.Text;
using TMPro;
using UnityEngine;

public static class Chat
{
    public struct Element : IEquatable<Element>
    {
        public string   Author;
        public string   Message;
        public DateTime Time;

        public override bool Equals(object obj)
        {
            return obj is Element element && Equals(element);
        }

        /// <summary>
        /// Time is part of equality, so the same author and text sent at different moments are
        /// distinct entries.
        /// </summary>
        public bool Equals(Element other)
        {
            return Author  == other.Author &&
                   Message == other.Message &&
                   Time    == other.Time;
        }

        public override int GetHashCode()
        {
            // Combines the same three fields as Equals, so equal elements always hash alike.
            int hashCode = -1458305026;
            hashCode     = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Author);
            hashCode     = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Message);
            hashCode     = hashCode * -1521134295 + Time.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Element left, Element right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Element left, Element right)
        {
            return !(left    == right);
        }
    }

    private static Queue<Element> m_history = new Queue<Element>(256);

    public static Queue<Element> History => m_history;

    public static event Action<Element> Added;

    public static void Add(string author, string message)
    {
        Element element = new Element() { Author = author, Message = message, Time = DateTime.Now };

        m_history.Enqueue(element);

        // Enqueueing first and then trimming keeps at most 256 entries. The 257th add drops the
        // oldest one.
        if (m_history.Count > 256)
            m_history.Dequeue();

        // Subscribers receive the entry after any trimming.
        Added?.Invoke(element);
    }

    /// <summary>
    /// Clearing raises no event, so listeners must refresh on their own.
    /// </summary>
    public static void Clear()
    {
        m_history.Clear();
    }
}

public class ChatItemUi : MonoBehaviour, ITemplateItem<ChatUi, Chat.Element>
{
    [NotNull]
    [SerializeField]
    private TMP_Text m_text;

    [NotNull]
    [SerializeField]
    [Tooltip("Format: 0 = date, 1 = author, 2 = message")]
    private string m_format = "{1}: {2}";

    [NotNull]
    [SerializeField]
    [Tooltip("Format for messages with empty author: 0 = date, 1 = author, 2 = message")]
    private string m_rawFormat = "{2}";

    public  TMP_Text Text => m_text;

    private Chat.Element m_element;
    public void Set(ChatUi context, Chat.Element data)
    {
        // Formatting is skipped when the same element is set again. A repeated message with a new
        // time still reformats.
        if (m_element != data)
        {
            m_element     = data;
            // A null or empty author selects m_rawFormat, which by default shows only the message.
            string format = string.IsNullOrEmpty(data.Author) ? m_rawFormat : m_format;
            m_text.SetTextFormat(format, data.Time.ToShortTimeString(), data.Author, data.Message);
        }
    }
}
