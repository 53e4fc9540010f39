using System.Linq;
using UnityEngine;

/// <summary>
/// Renderers drawn in first person (tools, hands): found under a root, and checked to be exactly those.
/// </summary>
public static class FirstPersonUtils
{
    public static Renderer[] FindRenderers(Transform root)
    {
        return root.GetComponentsInChildren<Renderer>(true);
    }

    public static ValidationErrors ValidateRenderers(Transform root, Renderer[] renderers)
    {
        var found = FindRenderers(root);
        var missing = found.Except(renderers).ToArray();
        var extra = renderers.Where(r => r == null || !r.transform.IsChildOf(root)).ToArray();
        if (missing.Length == 0 && extra.Length == 0)
            return ValidationErrors.None;

        return ValidationErrors.Create($"Renderers not listed: {missing.Length}, listed but missing or not under {root.name}: {extra.Length}", true);
    }
}
