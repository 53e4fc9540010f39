/*
 * Gives code outside behaviours per-frame static events. The events are raised by two hidden
 * behaviours on one persistent object, created before the first scene loads.
 * ApplicationCallbacksBegin runs at the earliest execution order and raises the begin events.
 * ApplicationCallbacksEnd runs at the latest and raises the update, late-update, quit and destroy
 * events. Handlers are static, so they stay subscribed until removed.
 */
using System;
using UnityEngine;

/// <summary>Frame callbacks for code which is not a behaviour, raised by two hidden behaviours running first and last.</summary>
public static class ApplicationCallbacks
{
    public static event Action BeginUpdate;
    public static event Action BeginFixedUpdate;
    public static event Action Updated;
    public static event Action EndUpdate;
    public static event Action EndLateUpdate;
    public static event Action EndOnApplicationQuit;
    public static event Action Destroyed;

    private static GameObject m_host;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        // The guard makes a repeated Init do nothing.
        if (m_host != null)
            return;
        m_host = new GameObject("ApplicationCallbacks");
        // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes, and
        // DontDestroyOnLoad keeps it alive across scene loads.
        m_host.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(m_host);
        m_host.AddComponent<ApplicationCallbacksBegin>();
        m_host.AddComponent<ApplicationCallbacksEnd>();
    }

    internal static void RaiseBeginUpdate() => BeginUpdate?.Invoke();
    internal static void RaiseBeginFixedUpdate() => BeginFixedUpdate?.Invoke();

    internal static void RaiseEndUpdate()
    {
        // Updated handlers run before EndUpdate handlers within the same frame.
        Updated?.Invoke();
        EndUpdate?.Invoke();
    }

    internal static void RaiseEndLateUpdate() => EndLateUpdate?.Invoke();
    internal static void RaiseApplicationQuit() => EndOnApplicationQuit?.Invoke();
    internal static void RaiseDestroyed() => Destroyed?.Invoke();
}

/// <summary>
/// -32000 runs this Update and FixedUpdate before scripts with a higher execution order, including
/// the default 0.
/// </summary>
[DefaultExecutionOrder(-32000)]
internal class ApplicationCallbacksBegin : MonoBehaviour
{
    private void Update() => ApplicationCallbacks.RaiseBeginUpdate();
    private void FixedUpdate() => ApplicationCallbacks.RaiseBeginFixedUpdate();
}

/// <summary>
/// 32000 makes these callbacks follow scripts with a lower execution order.
/// </summary>
[DefaultExecutionOrder(32000)]
internal class ApplicationCallbacksEnd : MonoBehaviour
{
    private void Update() => ApplicationCallbacks.RaiseEndUpdate();
    private void LateUpdate() => ApplicationCallbacks.RaiseEndLateUpdate();
    private void OnApplicationQuit() => ApplicationCallbacks.RaiseApplicationQuit();
    private void OnDestroy() => ApplicationCallbacks.RaiseDestroyed();
}
