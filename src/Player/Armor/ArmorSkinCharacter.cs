/*
 * Body armor skin that reads its Armor from an inspector field, which Reset fills from the
 * parents.
 */
using UnityEngine;

public class ArmorSkinCharacter : ArmorSkin
{
	[NotNull]
	[SerializeField] private Armor m_armor;

	protected override void Reset()
	{
		base.Reset();
		m_armor = GetComponentInParent<Armor>();
	}

	protected override Armor GetArmor()
	{
		return m_armor;
	}
}
