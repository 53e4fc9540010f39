using System;
using UnityEngine.InputSystem;

/// <summary>A binding the player changed, kept in the options: the action and binding by id, and the path it is bound to (empty: unbound).</summary>
[Serializable]
public struct InputBindingOverrideData
{
    public string Action;
    public string Binding;
    public string Path;

    public InputBindingOverrideData(InputAction action, InputBinding binding, string overridePath)
    {
        Action = action.id.ToString();
        Binding = binding.id.ToString();
        Path = overridePath;
    }
}

public static class InputBindingOverrideExtensions
{
    /// <summary>The overridden bindings of the asset.</summary>
    public static List<InputBindingOverrideData> ExportOverrides(this InputActionAsset asset)
    {
        var overrides = new List<InputBindingOverrideData>();
        foreach (var map in asset.actionMaps)
            foreach (var action in map.actions)
                foreach (var binding in action.bindings)
                    if (binding.overridePath != null)
                        overrides.Add(new InputBindingOverrideData(action, binding, binding.overridePath));
        return overrides;
    }

    /// <summary>Overrides the bindings listed; with <paramref name="removeOtherOverrides"/> the other bindings get their default path back.</summary>
    public static void ApplyBindingOverrides(this InputActionAsset asset, IEnumerable<InputBindingOverrideData> overrides, bool removeOtherOverrides)
    {
        var paths = new Dictionary<(string, string), string>();
        foreach (var data in overrides)
            paths[(data.Action, data.Binding)] = data.Path;

        foreach (var map in asset.actionMaps)
        {
            foreach (var action in map.actions)
            {
                var bindings = action.bindings;
                for (int i = 0; i < bindings.Count; i++)
                {
                    if (paths.TryGetValue((action.id.ToString(), bindings[i].id.ToString()), out string path))
                        action.ApplyBindingOverride(i, path);
                    else if (removeOtherOverrides && bindings[i].overridePath != null)
                        action.ApplyBindingOverride(i, null);
                }
            }
        }
    }
}
