/*
 * Periodically swaps each slot of the assigned inventory with a randomly chosen slot, using the
 * interval passed to OnUpdate.
 */
using Rock;
using UnityEngine;

/// <summary>
/// Move inventory items around :shrug:
/// </summary>
public class InventoryShuffleTest : MonoBehaviour
{
  [SerializeField]
  [NotNull]
  private Inventory m_inventory;

  [SerializeField]
  private int m_interval = 5;

  public void OnEnable()
  {
    this.OnUpdate(m_interval, s => s.Shuffle());
  }

  private void Shuffle()
  {
    int capacity = m_inventory.Capacity;

    for (int i = 0; i < capacity; i++)
    {
      // The int overload excludes the upper bound, so random is always a valid slot index from 0
      // to capacity-1; a capacity of 0 skips the loop entirely.
      int random = Random.Range(0, capacity);
      if (i == random)
      {
        continue;
      }

      m_inventory.Swap(i, random);
    }

    // Shuffle hands itself back to OnUpdate with the same interval, so the single call from
    // OnEnable keeps the cycle going.
    this.OnUpdate(m_interval, s => s.Shuffle());
  }
}
