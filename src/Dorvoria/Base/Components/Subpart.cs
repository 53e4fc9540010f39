using UnityEngine;

/// <summary>
/// Explicitly instantiated gameobject with subpart "persistance capabilities" - gameobject is persistent,
/// because it is part of the another persistent object.
/// </summary>
public class Subpart : ItemObject
{
    [NotNull]
    [Tooltip("The name of the slots into which subpart can be attached, subparts can be attached only to SubpartSlot with same name")]
    public string[] SlotNames = EmptyArray<string>.Value;

    [Space]
    [Tooltip("True when subpart is destroyed variant of other subpart")]
    public bool IsDestroyed;

    public virtual bool CanInstantiateInto(SubpartSlot slot, out string notificationId)
    {
        notificationId = null;
        return true;
    }

    public virtual bool CanRemoveFrom(SubpartSlot slot, out string notificationId)
    {
        notificationId = null;
        return true;
    }
}
