/*
 * Holds the inventory tab kinds for the left and right sides.
 */
using UnityEngine;

public class UiContextInventoryData : MonoBehaviour
{
	public InventoryTabKind LeftTab;

	public InventoryTabKind RightTab;
}
