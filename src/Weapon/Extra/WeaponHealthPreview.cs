/*
 * A global on/off switch held by the first object that enables it. Only that same object can
 * switch it off, and requests from other objects are ignored while it is held.
 */
using System;
using Rock;
using UnityEngine;

public static class WeaponHealthPreview
{
    private static UnityEngine.Object m_handler;

    public static bool Enabled => m_handler != null;        

    public static void Enable(UnityEngine.Object handler, bool enable)
    {
        if (enable && m_handler == null)
            m_handler = handler;
        else if (!enable && m_handler == handler)
            m_handler = null;
    }
}
