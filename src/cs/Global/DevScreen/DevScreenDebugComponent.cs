/*
 * Base for debug behaviours whose enabled state follows IsEnabled, set at Awake and again whenever
 * DevSettings.Changed fires.
 */
using UnityEngine;

public abstract class DevScreenDebugComponent : MonoBehaviour
{
    public abstract bool IsEnabled { get; }

    private void Awake()
    {
        DevSettings.Changed += Refresh;
        Refresh();
    }

    private void OnDestroy()
    {
        DevSettings.Changed -= Refresh;
    }

    private void Refresh()
    {
        enabled = IsEnabled;
    }
}
