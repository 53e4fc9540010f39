using UnityEngine;

public static class UnityObjectHelpers
{
    /// <summary>Destroys the object: at the end of the frame when playing, at once in the editor.</summary>
    public static void DestroyAuto(this Object obj)
    {
        if (Application.isPlaying)
            Object.Destroy(obj);
        else
            Object.DestroyImmediate(obj);
    }

    /// <summary>A copy of the object (an asset copy that can be changed without changing the asset), under the same name.</summary>
    public static T Clone<T>(this T original) where T : Object
    {
        var clone = Object.Instantiate(original);
        clone.name = original.name;
        return clone;
    }
}
