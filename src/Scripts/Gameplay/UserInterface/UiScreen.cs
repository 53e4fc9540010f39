using System;
using UnityEngine;

/// <summary>Screen (window) opened by a <see cref="UiScreenManager"/>: its object is active while it is the top screen.</summary>
[DisallowMultipleComponent]
public class UiScreen : MonoBehaviour
{
    private UiScreenManager m_manager;

    /// <summary>Manager that opened this screen, else the one it stands under.</summary>
    public UiScreenManager Manager
    {
        get => m_manager != null ? m_manager : m_manager = GetComponentInParent<UiScreenManager>(true);
        internal set => m_manager = value;
    }

    public UiScreen OpenScreen(UiScreen screen) => Manager != null ? Manager.Open(screen) : null;

    public void CloseScreen()
    {
        if (Manager != null)
            Manager.Close(this);
    }

    /// <summary>Called when the screen leaves its manager's stack.</summary>
    public virtual void OnClose() { }
}

/// <summary>Dialog screen: its confirm button calls Submit, which runs the action its opener gave and closes the screen.</summary>
public class UiDialog : MonoBehaviour
{
    public Action OnSubmit;

    public void Submit()
    {
        OnSubmit?.Invoke();
        GetComponent<UiScreen>().CloseScreen();
    }
}
