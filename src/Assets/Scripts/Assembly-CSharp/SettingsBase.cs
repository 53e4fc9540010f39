/*
 * Base for settings types; RaiseChanged fires a static Changed event separate for each T, and
 * Clone makes a shallow memberwise copy.
 */
using System;
using UnityEngine;

public abstract class SettingsBase
{
}

public abstract class SettingsBase<T> : SettingsBase where T : class, new()
{
    public static event Action Changed;

    public virtual T Clone()
    {
        return (T)(MemberwiseClone());
    }

    public static void RaiseChanged()
    {
        Changed?.Invoke();
    }
}
