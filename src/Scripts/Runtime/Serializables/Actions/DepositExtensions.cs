/*
 * Mines a deposit into an inventory. The public Mine returns a MiningEvent that records the miner,
 * the ore, the amount collected, the miner's position, and a Full flag when the inventory took
 * less than was offered. The private Mine reduces the deposit's yield only by the share that
 * actually fit.
 */
using Rock;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Static extension class to deposit interface
/// </summary>
public static class DepositExtensions
{
    /// <summary>Mine a deposit</summary>
    /// <param name="deposit">Deposit to mine</param>
    /// <param name="miningAmount">Amount to mine</param>
    /// <param name="efficiency">Efficiency of miner</param>
    /// <param name="miner">Miner</param>
    /// <param name="targetInventory">Target inventory</param>
    /// <param name="inventoryContext">Context of inventory activity</param>
    public static MiningEvent Mine(this IDeposit deposit, int miningAmount, float efficiency, NetworkIdentity miner, InventoryBase targetInventory, GameObject inventoryContext = null)
    {
        Mine(deposit, miningAmount, efficiency, targetInventory, inventoryContext, out var ore, out var collectedAmount, out var isFull);
        MiningEvent result = default(MiningEvent);
        result.Miner = miner;
        result.Item = ore;
        result.Amount = collectedAmount;
        result.Location = miner.transform.position;
        result.Flags = (isFull ? MiningFlags.Full : MiningFlags.None);
        return result;
    }

    private static int Mine(IDeposit deposit, int mineAmount, float efficiency, IInventory targetInventory, GameObject inventoryContext, out ItemDefinition ore, out int collectedAmount, out bool isFull)
    {
        ore = deposit.Ore;
        int yield = deposit.Yield;
        // The amount mined is limited by the remaining yield, so a deposit can never be reduced
        // below zero here.
        float minedAmount = Mathf.Min((float)mineAmount * deposit.MiningSpeed, (float)yield);
        if (minedAmount > 0f)
        {
            // Efficiency scales how many items are offered, with a minimum of one item whenever
            // anything is mined.
            int addAmount = Mathf.Max(1, Mathf.RoundToInt(minedAmount * efficiency));
            collectedAmount = targetInventory.Add(inventoryContext, ore, PropertySetReader.EmptySet, addAmount);
            isFull = collectedAmount < addAmount;
            // For example, with a mine amount of 4, a speed of 0.5 and a yield of 10, minedAmount
            // is 2. An efficiency of 1.5 offers 3 items. If only 2 fit, isFull is true, and the
            // yield drops by ceil(2 × 2/3) = 2, to 8.
            int result = Mathf.CeilToInt(minedAmount * ((float)collectedAmount / (float)addAmount));
            deposit.Yield = yield - result;
            return result;
        }
        collectedAmount = 0;
        isFull = false;
        return 0;
    }
}
