/*
 * Rolls loot into an IInventory. A definition picks a random number of sets, and the sets are
 * drawn by weight, with or without replacement. Each drawn set adds one random item or all of its
 * items, with random scaled amounts. Draws use a shared static list as a working copy of the
 * entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public static class LootExtensions
{
    private static List<LootDefinition.Entry> m_tmp = new List<LootDefinition.Entry>(16);

    public static void SpawnLoot(this LootDefinition loot, IInventory output, float setCountMultiplier, float amountMultiplier)
    {
        // Example: MinSetCount 1 and MaxSetCount 3 with a multiplier of 2 roll in [2, 6], and 4.4
        // rounds to 4.
        int setCount = Mathf.RoundToInt(Random.Range(loot.MinSetCount * setCountMultiplier, loot.MaxSetCount * setCountMultiplier));

        if (!loot.RepeatSets)
        {
            // Without repeats a set can be drawn at most once, so the count is capped at the
            // number of sets; with 3 sets, the 4 above becomes 3.
            setCount = Math.Min(loot.ItemSets.Length, setCount);
        }

        loot.ItemSets.SpawnLoot(output, setCount, amountMultiplier, loot.RepeatSets, loot.SingleItemPerSet);
    }

    public static void SpawnLoot(this LootDefinition.Entry[] itemSets, IInventory output, int setCount, float amountMultiplier, bool repeatSets, bool singleItemPerSet)
    {
        using (m_tmp.Temporary())
        {
            float combinedWeight = 0f;
            foreach (var itemSet in itemSets)
            {
                m_tmp.Add(itemSet);
                combinedWeight += itemSet.Weight;
            }
            
            for (int i = 0; i < setCount; i++)
            {
                // Walks the entries, subtracting each weight until rng fits. Example: weights 1
                // and 3 give a total of 4, and rng 2.5 skips the first (leaving 1.5) and picks the
                // second.
                float rng = Random.value * combinedWeight;
                for (int j = 0; j < m_tmp.Count; j++)
                {
                    var itemSet = m_tmp[j];
                    if(rng <= itemSet.Weight)
                    {
                        itemSet.ItemSet.Spawn(output, amountMultiplier, singleItemPerSet);
                        if (repeatSets)
                        {
                            break;
                        }

                        // Without repeats, the drawn entry leaves the working list and its weight
                        // leaves the total, so later draws see only the rest.
                        m_tmp.RemoveAtFast(j);
                        combinedWeight -= itemSet.Weight;
                        break;
                    }
                    rng -= itemSet.Weight;
                }
            }
        }
    }

    public static void Spawn(this ItemSet set, IInventory output, float amountMultiplier, bool singleItemPerSet)
    {
        if (singleItemPerSet)
        {
            SpawnItem(output, amountMultiplier, set.Items.RandomItem());
        }
        else
        {
            foreach (var item in set.Items)
            {
                SpawnItem(output, amountMultiplier, item);
            }
        }
    }

    private static void SpawnItem(IInventory output, float amountMultiplier, ItemSet.Entry item)
    {
        // Amounts are scaled before rounding. For example, a range of 1 to 2 with multiplier 0.3
        // gives 0.3 to 0.6, which rounds to 0 or 1, and 0 adds nothing.
        int amount = Mathf.RoundToInt(Random.Range(item.MinAmount * amountMultiplier, item.MaxAmount * amountMultiplier));
        if (amount > 0)
        {
            output.Add(null, item.Item, PropertySetReader.EmptySet, amount, 0);
        }
    }
}
