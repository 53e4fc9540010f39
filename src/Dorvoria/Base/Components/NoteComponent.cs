using UnityEngine;

/// <summary>
/// Component which stores note.
/// </summary>
public class NoteComponent : MonoBehaviour
{
    [TextArea]
    public string Note;
}
