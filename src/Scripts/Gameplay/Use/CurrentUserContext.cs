/*
 * Sets a static current user for a scope. The constructor saves the previous value and installs
 * the new one, and Dispose restores the saved value, so nested contexts must be disposed in
 * reverse order.
 */
using System;
using UnityEngine;

public struct CurrentUserContext : IDisposable
{
    private static GameObject m_current;
    private GameObject m_original;

    public static GameObject Current => m_current;

    public CurrentUserContext(GameObject user)
    {
        m_original = m_current;
        m_current = user;
    }

    public void Dispose()
    {
        m_current = m_original;
    }
}
