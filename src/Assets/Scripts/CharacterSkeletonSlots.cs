/*
 * Named lookup of skeleton attachment transforms. TryGetSlot scans Slots linearly and returns the
 * first element whose Name matches; with no match it outputs null and returns false.
 */
using System;
using UnityEngine;

public class CharacterSkeletonSlots : MonoBehaviour
{
    [Serializable]
    public struct Element
    {
        [NotNull] public string Name;
        [NotNull] public Transform Slot;
    }

    public Element[] Slots = EmptyArray<Element>.Value;

    public bool TryGetSlot(string slotName, out Transform slot)
    {
        foreach (Element element in Slots)
        {
            if (element.Name == slotName)
            {
                slot = element.Slot;
                return true;
            }
        }

        slot = null;
        return false;
    }
}
