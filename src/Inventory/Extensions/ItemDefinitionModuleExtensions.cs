using System;
using JetBrains.Annotations;

/// <summary> Extension methods for ItemDefinition </summary>
public static class ItemDefinitionModuleExtensions {
  /// <summary> Try to get all prefab objects of requested type </summary>
  public static ComponentFilterIterator<GridModule> GetModules([NotNull] this ItemDefinition item) {
    return item.GetPrefabs<GridModule>();
  }

  /// <summary> Try to get a prefab with requested variant key </summary>
  public static GridModule GetModulePrefab([NotNull] this ItemDefinition item, [NotNull] string variantKey) {
    foreach (var prefab in item.Prefabs) {
      if (prefab.TryGetComponent(out GridModule module)) {
        if (string.Equals(module.VariantKey ?? string.Empty, variantKey ?? string.Empty, StringComparison.OrdinalIgnoreCase)) {
          return module;
        }
      }
    }

    return null;
  }
}
