using UnityEngine;

// Editor bookkeeping (undo records, dirty marks) that scripts call on objects they change in edit mode.
// In a player build there is no undo history and nothing to save, so these do nothing there.
public static partial class EditorUtils
{
    public static void RecordUndo(this Object obj, string name)
    {
#if UNITY_EDITOR
        UnityEditor.Undo.RecordObject(obj, name);
#endif
    }

    public static void RecordCompleteUndo(this Object obj, string name = "Change")
    {
#if UNITY_EDITOR
        UnityEditor.Undo.RegisterCompleteObjectUndo(obj, name);
#endif
    }

    public static void SetDirty(this Object obj)
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(obj);
#endif
    }
}
