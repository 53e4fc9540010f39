using UnityEngine;

public static class ObjectDestroyExtensions
{
    /// <summary>Destroys the object: at the end of the frame when playing, at once in the editor.</summary>
    public static void DestroyAuto(this Object obj)
    {
        if (Application.isPlaying)
            Object.Destroy(obj);
        else
            Object.DestroyImmediate(obj);
    }
}
