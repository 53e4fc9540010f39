/*
 * Data component recording the item definition and variant key of a destroyed module.
 */
using UnityEngine;

public class DataDestroyedModule : DataComponent
{
    public ItemDefinition OriginalItem;

    public string OriginalVariantKey;
}
