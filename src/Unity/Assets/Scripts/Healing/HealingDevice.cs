/*
 * Heals a user's Health when its level lies strictly between 0 and 1, spending a device charge for
 * each refill.
 */
using UnityEngine;

public class HealingDevice : HealingDeviceBase
{
	protected override bool CanRefill(GameObject user)
	{
		Health health;
		return CanRefill(user, out health);
	}

	protected override void Refill(GameObject user)
	{
		// CanRefill is checked first, so no charge is spent on a user whose level is zero or
		// already full.
		if (CanRefill(user, out Health health) && ChargeDevice.TryConsumeCharge())
		{
			health.SetHealthLevel(CalculateLevel(health.Level, health.MaxHP), base.gameObject, DamageType.Healing);
		}
	}

	private bool CanRefill(GameObject user, out Health health)
	{
		return user.TryGetComponent<Health>(out health) && health.Level > 0f && health.Level < 1f;
	}
}
