/*
 * Keeps the list of deposit locations that sit under one parent object, which serves as the group
 * that regeneration picks from. The group is found or added on a deposit's parent and refreshed
 * from that parent's children.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class IslandDepositGroup : TrackingBehaviour<IslandDepositGroup>
{
	[NotNull]
	public RegenerationLocation[] Deposits = EmptyArray<RegenerationLocation>.Value;

	public static IslandDepositGroup GetOrCreate(RegenerationLocation deposit)
	{
		Transform parent = deposit.gameObject.transform.parent;
		if (parent != null)
		{
			IslandDepositGroup group = parent.gameObject.GetOrAddComponent<IslandDepositGroup>();
			group.Refresh();
			return group;
		}
		// A deposit at the scene root has no group, so null is returned after the error.
		Debug.LogErrorFormat(deposit.gameObject, "Deposit '{0}' cannot be on root object, it needs parent which represents deposit group", deposit.gameObject.name);
		return null;
	}

	public void Refresh()
	{
		List<RegenerationLocation> deposits = new List<RegenerationLocation>(8);
		// Only children returned by GetChildren that carry a RegenerationLocation are kept.
		foreach (Transform child in base.gameObject.GetChildren())
		{
			if (child.gameObject.TryGetComponentSafe<RegenerationLocation>(out var deposit))
			{
				deposits.Add(deposit);
			}
		}
		Deposits = deposits.ToArray();
	}

	[Button]
	private void Editor_Refresh()
	{
		// The editor button uses GetComponentsInChildren instead, which also takes nested
		// descendants and this object itself.
		Deposits = GetComponentsInChildren<RegenerationLocation>();
	}
}
