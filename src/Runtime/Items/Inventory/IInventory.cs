// The inventory types, the grid placement and iterator and the archive help stand in Dorvoria and Rock.InventorySystem; their callers use them without importing these.
global using Dorvoria;
global using Rock.InventorySystem;
using System;
using UnityEngine;

/// <summary>Anything items can be put into and taken from; each call returns the amount it handled.</summary>
public interface IInventory
{
    int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0);
    int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex);
    int GetAmount(ItemDefinition item, PropertySetReader stats, int maxRequiredAmount);
    int GetSpace(ItemDefinition item, PropertySetReader stats, int maxRequiredSpace);
}

/// <summary>An inventory that can merge its partial stacks.</summary>
public interface IInventoryRestack
{
    void Restack();
}

/// <summary>Adds the stats of a component or an item definition to a property set (shown in tooltips and details).</summary>
public interface IStatsProvider
{
    void GetStats(PropertySet result);
}

/// <summary>Marks the inventory type whose transfers the given handler type validates.</summary>
public interface IInventoryTransferHandler<T> where T : InventoryBase { }

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class InventoryHandlerAttribute : Attribute
{
    public readonly Type HandlerType;

    public InventoryHandlerAttribute(Type handlerType)
    {
        HandlerType = handlerType;
    }
}

/// <summary>A source of items the players have seen, scanned a few at a time into the item memory.</summary>
public interface IKnownItemsSource
{
    int SlotCount { get; }
    void Scan(ItemMemory memory);
}
