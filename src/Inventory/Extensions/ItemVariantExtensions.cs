using System;
using JetBrains.Annotations;
using UnityEngine;

/// <summary> Collection of useful extension methods for working with types, which derive from ItemObject </summary>
public static class ItemVariantExtensions {
  /// <summary> Get object, which can be used to iterate through all variants </summary>
  public static VariantIterator GetVariants(this ItemDefinition item) {
    return new VariantIterator(item);
  }

  /// <summary> Find an index of this element in prefabs collection. Can be used to remapping prefab after changing Item </summary>
  public static int GetVariantIndex<T>([NotNull] this T element) where T : ItemObject {
    var item = element.Item;
    var variant = element.VariantKey;

    if (item != null) {
      for (var i = 0; i < item.VariantCount; ++i) {
        if (item.Prefabs[i].TryGetComponent(out T other) && other.VariantKey == variant) {
          return i;
        }
      }
    }

    return -1;
  }

  /// <summary> Find next prefab of same type in linked item definition, which can be used as next variant </summary>
  public static T FindNextPrefab<T>([NotNull] this T current, [NotNull] Func<T, T, bool> predicate) where T : ItemObject {
    if (current.Item == null || current.Item.Prefabs.Length <= 1) {
      return default;
    }

    var startIndex = current.GetVariantIndex();
    var maxIndex = current.Item.VariantCount;

    for (var offset = 1; offset < maxIndex; ++offset) {
      var index = (startIndex + offset) % maxIndex;
      var result = current.Item.GetPrefab<T>(index);

      if (result != null && predicate(current, result)) {
        return result;
      }
    }

    return default;
  }
}
