/*
 * Each frame shows the icon and amount of slot 0 of the assigned inventory, hiding the image when
 * that slot is empty or no inventory is set.
 */
using UnityEngine;
using UnityEngine.UI;


public class InventoryItemPreview : MonoBehaviour
{
    public Inventory Inventory;
    public Image  Image;
    public Text   Amount;

    public void Update()
    {
        if (Inventory == null || !Inventory.TryGetSlot(0, out InventoryItem item))
        {
            item = default;
        }
        if (Image != null)
            Image.gameObject.SetActive(item.Item != null);

        if (Image != null)
        {
            Image.sprite = item.Item != null ? item.Item.Icon : null;
            Image.DisableSpriteOptimizations();
        }
        if (Amount != null)
        {
            // The amount text is blank only for an amount of exactly 1.
            Amount.text = item.Amount != 1 ? item.Amount.ToString() : string.Empty;
        }
    }
}
