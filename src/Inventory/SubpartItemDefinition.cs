using UnityEngine;
using UnityEngine.Serialization;

/// <summary> Special ItemDefinition for items, used as another parts attached to drillship </summary>
public class SubpartItemDefinition : ItemDefinition {
  // Obsolete values
  [FormerlySerializedAs("Prefabs")]
  public Subpart[] Old_Prefabs;
}
