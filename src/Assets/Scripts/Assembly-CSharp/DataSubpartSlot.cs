/*
 * Data component for a subpart slot: item, variant name and the saved subpart object.
 */
using UnityEngine;

public class DataSubpartSlot : DataComponent
{
    public ItemDefinition SubpartItem;

    public string VariantName;

    public DataGameObject Subpart;
}
