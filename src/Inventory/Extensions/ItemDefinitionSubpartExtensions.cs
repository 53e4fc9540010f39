using System;
using System.Linq;
using JetBrains.Annotations;

/// <summary> Extension methods for ItemDefinition </summary>
public static class ItemDefinitionSubpartExtensions {
  /// <summary> Try to get all prefab objects of requested type </summary>
  public static ComponentFilterIterator<Subpart> GetSubparts([NotNull] this ItemDefinition item) {
    return new ComponentFilterIterator<Subpart>(item.Prefabs);
  }

  /// <summary> Try to get a prefab with requested variant key </summary>
  [CanBeNull]
  public static Subpart GetSubpartPrefab([NotNull] this ItemDefinition item, [NotNull] string variantKey) {
    foreach (var prefab in item.Prefabs) {
      if (prefab.TryGetComponent(out Subpart module)) {
        if (string.Equals(module.VariantKey ?? string.Empty, variantKey ?? string.Empty, StringComparison.OrdinalIgnoreCase)) {
          return module;
        }
      }
    }

    return null;
  }

  /// <summary> Try to get a prefab with requested variant key, or any prefab if variant wasn't found </summary>
  [CanBeNull]
  public static Subpart GetSubpartPrefabWithFallback([NotNull] this ItemDefinition item, [NotNull] string variantKey) {
    return item.GetSubpartPrefab(variantKey) ?? item.GetSubparts().FirstOrDefault();
  }
}
