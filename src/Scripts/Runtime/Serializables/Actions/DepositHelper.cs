using System.Collections.Generic;
using UnityEngine;

/// <summary>A deposit query helper</summary>
public struct DepositHelper
{
    /// <summary>Reference ore</summary>
    public ItemDefinition Ore;
    /// <summary>Reference position</summary>
    public Vector3 Position;
    /// <summary>Closest deposit</summary>
    public DepositLocationSurface ClosestDeposit;
    /// <summary>Distance squared to closest deposit</summary>
    public float DistanceSquared;
    /// <summary>Were any deposits available?</summary>
    public bool DepositsAvailable;

    /// <summary>Constructor</summary>
    public DepositHelper(ItemDefinition ore, Vector3 position, float searchDistance = float.MaxValue)
    {
        Ore = ore;
        Position = position;
        DistanceSquared = searchDistance * searchDistance;
        ClosestDeposit = null;
        DepositsAvailable = false;
    }

    /// <summary>Include a deposit in results</summary>
    /// <param name="deposit">Result deposit</param>
    public void Include(DepositLocationSurface deposit)
    {
        if (!(deposit.Ore != Ore))
        {
            DepositsAvailable = true;
            if (deposit.Yield > 0)
            {
                float distanceSquared = Vector3.SqrMagnitude(Position - deposit.transform.position);
                if (distanceSquared < DistanceSquared)
                {
                    DistanceSquared = distanceSquared;
                    ClosestDeposit = deposit;
                }
            }
        }
    }

    /// <summary>Include deposits in the search</summary>
    /// <param name="enumerator">Deposit enumerator</param>
    public void Include<TEnumerator>(TEnumerator enumerator) where TEnumerator : struct, IEnumerator<DepositLocationSurface>
    {
        while (enumerator.MoveNext())
        {
            Include(enumerator.Current);
        }
    }
}
