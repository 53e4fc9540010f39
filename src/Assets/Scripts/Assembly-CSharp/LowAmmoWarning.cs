/*
 * Plays a low-ammo sound and HUD notice, at most once per interval, while the cargo is short of
 * any turret's loaded ammo type.
 */
using System.Collections.Generic;
using UnityEngine;

public class LowAmmoWarning : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private OnlineCargo m_cargo;

	[NotNull]
	[SerializeField]
	private DefenseSystem m_defenseSystem;

	[SerializeField]
	private int m_requiredItemCount = 1;

	[SerializeField]
	[Tooltip("Inverval in which to repeat warning")]
	private float m_interval = 20f;

	[SerializeField]
	private AudioSource m_errorSound;

	[SerializeField]
	private HudNotification m_errorNotification;

	private List<ItemDefinition> m_ammo = new List<ItemDefinition>(4);

	private float m_lastTime;

	private void Update()
	{
		// The interval is checked first, so turrets are scanned only when a warning could fire.
		// With the default of 20 and m_lastTime starting at 0, the first warning comes after 20
		// seconds.
		if (Time.time > m_lastTime + m_interval && HasLowAmmo(out var lowAmmo))
		{
			m_lastTime = Time.time;
			if (m_errorSound != null)
			{
				m_errorSound.Play();
			}
			if (m_errorNotification != null)
			{
				HudNotifications.Add(m_errorNotification, lowAmmo.Name);
			}
		}
	}

	private bool HasLowAmmo(out ItemDefinition lowAmmo)
	{
		// m_ammo is reused as a scratch list, scoped by this token.
		using (CollectionExtensions.ClearToken<ItemDefinition> _ = m_ammo.Temporary())
		{
			foreach (Turret turret in m_defenseSystem.Turrets)
			{
				ItemDefinition loadedAmmo = turret.LoadedAmmo;
				// Each ammo type is checked once, however many turrets load it. Types carrying a
				// LowAmmoExclude stat are skipped.
				if (loadedAmmo != null && !m_ammo.Contains(loadedAmmo) && !loadedAmmo.Stats.TryGet("LowAmmoExclude", out var _))
				{
					m_ammo.Add(loadedAmmo);
				}
			}
			foreach (ItemDefinition item in m_ammo)
			{
				// The first short type found is the one named in the notification. With the
				// default requirement of 1, a type with none left in cargo counts as low.
				if (m_cargo.GetAmount(item, PropertySetReader.EmptySet, m_requiredItemCount) < m_requiredItemCount)
				{
					lowAmmo = item;
					return true;
				}
			}
		}
		lowAmmo = null;
		return false;
	}
}
