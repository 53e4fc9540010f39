/*
 * Broadcasts quest debugging notifications (begin, end, task completed) about any object through
 * one static event, which subscribers receive together with the object. Begin returns a disposable
 * token, so a using block reports the matching End automatically when it exits.
 */
using System;
using UnityEngine;

public static class QuestDebuggerEvent
{
    public enum EventKind
    {
        Begin,
        End,
        TaskCompleted
    }
    
    public struct Token : IDisposable
    {
        private object m_obj;
        
        public Token(object obj)
        {
            m_obj = obj;
        }
        
        /// <summary>
        /// Clears the stored object after reporting End, so the token no longer keeps that object
        /// referenced.
        /// </summary>
        public void Dispose()
        {
            End(m_obj);
            m_obj = default;
        }
    }
    
    public static event Action<EventKind, object> EventReported;

    public static Token Begin(object obj)
    {
        Raise(EventKind.Begin, obj);
        return new Token(obj);
    }

    public static void End(object obj)
    { 
        Raise(EventKind.End, obj);
    }

    public static void TaskCompleted(object obj)
    {
        Raise(EventKind.TaskCompleted, obj);
    }
    
    private static void Raise(EventKind kind, object obj)
    {
        // The null-conditional call means raising with no subscribers does nothing.
        EventReported?.Invoke(kind, obj);
    }
}
