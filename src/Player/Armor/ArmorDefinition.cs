/*
 * Asset describing one armor type: its physics material, its skins for hands and body, its damaged
 * materials, and how much damage it soaks up before passing the rest on.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;

[CreateAssetMenu(menuName = "Game/Weapons/Armor definition")]
public class ArmorDefinition : Definition
{
	[NotNull] public PhysicsMaterial Material;

	public SkinnedMeshExtra HandsSkin;
	public SkinnedMeshExtra CharacterSkin;
	public ArmorDestroyedModel DestroyedSkin;

	public Material[] DamagedHandsMaterials;
	public Material[] DamagedCharacterMaterials;
	public float DamageThreshold = 0f;

	public float MaxHP = 100f;

	public virtual void OnEquip(GameObject character)
	{
	}

	public virtual void OnUnequip(GameObject character)
	{
	}

	public virtual float ApplyDamage(float armorLevel, ref DamageEvent damage)
	{
		// Water and heat damage bypass armor entirely: the level stays the same and the damage is
		// left untouched.
		if (damage.DamageType == DamageType.Water || damage.DamageType == DamageType.Heat)
			return armorLevel;
		return ApplyDamage(armorLevel, MaxHP, ref damage.Damage);
	}

	/// <summary>
	/// Works in HP: the armor absorbs up to level × maxHP, and any leftover stays in damage.
	/// Example: level 0.5, maxHP 100 and damage 70 gives 50 absorbed, damage 20 and level 0; damage
	/// 30 instead gives level 0.2 and damage 0.
	/// </summary>
	public static float ApplyDamage(float armorLevel, float armorMaxHP, ref float damage)
	{
		if ((damage > 0f) && (armorLevel > 0f))
		{
			var armorHP = armorLevel * armorMaxHP;
			if (damage >= armorHP)
			{
				damage = damage - armorHP;
				return 0f;
			}
			else
			{
				var newArmorLevel = armorLevel - damage / armorMaxHP;
				damage = 0f;
				return newArmorLevel;
			}
		}

		return armorLevel;
	}
}
