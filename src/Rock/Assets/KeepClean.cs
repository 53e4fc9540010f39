using System;
using UnityEngine;

/// <summary>
/// Changes a shared asset (a material) for the running game without leaving it to be saved: in the editor the asset's
/// dirty state is put back when disposed; a player saves no asset, so there is nothing to put back.
/// </summary>
public readonly struct KeepClean : IDisposable
{
    public readonly Object Target;
#if UNITY_EDITOR
    private readonly bool m_wasDirty;
#endif

    public KeepClean(Object target)
    {
        Target = target;
#if UNITY_EDITOR
        m_wasDirty = target != null && UnityEditor.EditorUtility.IsDirty(target);
#endif
    }

    public void Dispose()
    {
#if UNITY_EDITOR
        if (Target != null && !m_wasDirty)
            UnityEditor.EditorUtility.ClearDirty(Target);
#endif
    }
}
