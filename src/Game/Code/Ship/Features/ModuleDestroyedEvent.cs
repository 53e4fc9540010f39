using UnityEngine;

/// <summary>Raised on the drillship when one of its grid modules is destroyed.</summary>
public struct ModuleDestroyedEvent
{
    /// <summary>
    /// Object credited with destroying the module.
    /// </summary>
    public GameObject Killer;
    /// <summary>
    /// The grid module that was destroyed.
    /// </summary>
    public GridModule Module;
}
