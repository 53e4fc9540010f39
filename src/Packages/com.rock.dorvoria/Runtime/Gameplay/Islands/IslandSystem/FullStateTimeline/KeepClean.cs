using System;

/// <summary>
/// Scope for changes to a shared material asset made while playing: in the editor the asset is left unmodified
/// (not marked dirty, so the change is not saved with it).
/// </summary>
public readonly struct KeepClean : IDisposable
{
    private readonly UnityEngine.Object m_target;

    public KeepClean(UnityEngine.Object target) => m_target = target;

    public void Dispose()
    {
#if UNITY_EDITOR
        if (m_target != null)
            UnityEditor.EditorUtility.ClearDirty(m_target);
#endif
    }
}
