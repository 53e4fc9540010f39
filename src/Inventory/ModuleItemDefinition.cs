using UnityEngine;
using UnityEngine.Serialization;

/// <summary> Special ItemDefinition for items, which can be placed into subpart module grid </summary>
public class ModuleItemDefinition : ItemDefinition {
  // Obsolete values
  [FormerlySerializedAs("Prefabs")]
  public GridModule[] Old_Prefabs;
}
