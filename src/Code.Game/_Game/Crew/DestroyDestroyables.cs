/*
 * Destroys every listed destroyable part that still has health. On the server each part's health
 * is set to zero, with this object as the source. Inactive parts are switched off and drop trash
 * directly. An editor button refills the list from child objects, with undo support.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using Debug = System.Diagnostics.Debug;

public class DestroyDestroyables : MonoBehaviour
{
    [NotNull][SerializeField] private DestroyablePart[] m_parts = EmptyArray<DestroyablePart>.Value;

    public void Destroy()
    {
        foreach (var part in m_parts)
        {
            if (part.Health.Level <= 0)
                continue;
            
            if (NetworkServer.active)
            {
                part.Health.SetHealthLevel(0, gameObject, DamageType.Unknown);
            }

            if (!part.isActiveAndEnabled)
            {
                part.SetState(false);
                part.SpawnTrash();
            }
        }
    }

    [Button(ButtonFlags.EditMenu | ButtonFlags.PreviewInPlayMode)]
    protected void LoadDestroyables()
    {
        this.RecordUndo("Load destroyables");
        m_parts = gameObject.GetComponentsInChildren<DestroyablePart>();
        this.SetDirty();
    }
}
