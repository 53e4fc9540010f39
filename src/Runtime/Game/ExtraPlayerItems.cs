/*
 * Adds each configured item, with its stats and amount, to the inventory of every player
 * instantiated while this component is enabled; players without an Inventory component get
 * nothing.
 */
using UnityEngine;

public class ExtraPlayerItems : MonoBehaviour
{
    public InventoryItem[] Items = EmptyArray<InventoryItem>.Value;

    private void OnEnable()
    {
        Player.Instantiated += Player_Instantiated;
    }

    private void OnDisable()
    {
        Player.Instantiated -= Player_Instantiated;
    }

    private void Player_Instantiated(Player obj)
    {
        if (obj.TryGetComponent<Inventory>(out var inventory))
        {
            foreach (InventoryItem item in Items)
            {
                inventory.Add(item.Item, item.Stats, item.Amount);
            }
        }
    }
}
