using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

// Animation previews in the editor (clips sampled into the scene, the Animation window resampled); the player has none.
public static class AnimatorEditorUtility
{
    // The clips that the component's fields hold, alone or in arrays and lists.
    public static AnimationClip[] FindClips(Component component)
    {
        var clips = new List<AnimationClip>();
        for (var type = component.GetType(); type != null; type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(component);
                if (value is AnimationClip clip && clip != null)
                    clips.Add(clip);
                else if (value is IEnumerable<AnimationClip> many)
                    foreach (var item in many)
                        if (item != null) clips.Add(item);
            }
        return clips.ToArray();
    }

    // Samples the first frame of each clip in turn on the animator's object.
    public static void PreviewClips(Animator animator, params AnimationClip[] clips)
    {
#if UNITY_EDITOR
        if (!AnimationMode.InAnimationMode())
            AnimationMode.StartAnimationMode();
        AnimationMode.BeginSampling();
        foreach (var clip in clips)
            if (clip != null) AnimationMode.SampleAnimationClip(animator.gameObject, clip, 0f);
        AnimationMode.EndSampling();
#endif
    }

    public static void ResampleAnimationWindow()
    {
#if UNITY_EDITOR
        var windowType = typeof(EditorWindow).Assembly.GetType("UnityEditor.AnimationWindow");
        foreach (var window in Resources.FindObjectsOfTypeAll(windowType))
        {
            object state = windowType.GetProperty("state", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(window);
            state?.GetType().GetMethod("ResampleAnimation", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(state, null);
        }
#endif
    }
}
