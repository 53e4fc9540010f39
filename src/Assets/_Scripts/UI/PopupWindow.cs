/*
 * Confirm/cancel popup: Show opens a window and stores the callbacks, and closing runs cancel
 * unless ConfirmAndClose ran first.
 */
using System;
using UnityEngine;

public class PopupWindow : GameWindow
{
    private Action m_confirmAction;
    private Action m_cancelAction;
    private bool m_confirmed;

    public void Show(Action confirmAction, Action cancelAction = null)
    {
        // The callbacks are set on the window that Open returns, not necessarily on this instance.
        var window = UiScreenManager<GameWindowManager>.Instance.Open(this) as PopupWindow;
        window.m_confirmAction = confirmAction;
        window.m_cancelAction = cancelAction;
        window.m_confirmed = false;
    }

    public void ConfirmAndClose()
    {
        // Set before closing, so OnClose sees the confirmation and skips the cancel callback.
        m_confirmed = true;
        CloseScreen();
        m_confirmAction?.Invoke();
    }

    public override void OnClose()
    {
        base.OnClose();
        if (!m_confirmed)
        {
            m_cancelAction?.Invoke();
        }
    }
}
