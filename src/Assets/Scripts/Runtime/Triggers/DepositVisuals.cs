/*
 * Base for components that update a deposit's look whenever its yield changes.
 */
using UnityEngine;

public abstract class DepositVisuals : MonoBehaviour
{
	public abstract void OnDepositChanged(DepositLocation deposit);
}
