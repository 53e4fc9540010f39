/*
 * Base for components that get Island.StateChanged callbacks only while enabled, in edit mode too.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public abstract class IslandBehaviour : MonoBehaviour
{
    private Action<Island> m_stateChanged;

    public IslandBehaviour()
    {
        // One delegate instance is created here and reused for both subscribing and unsubscribing.
        m_stateChanged = OnStateChanged;
    }

    public abstract void OnStateChanged(Island island);

    protected virtual void OnEnable()
    {
        Island.StateChanged += m_stateChanged;
    }

    protected virtual void OnDisable()
    {
        Island.StateChanged -= m_stateChanged;
    }
}
