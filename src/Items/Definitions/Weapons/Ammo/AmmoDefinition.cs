/*
 * Item definition wrapping AmmoStats, exposing derived values for display and adding the ammo's
 * stats after the base item stats.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Weapons/Ammo definition", fileName = "AmmoDefinition")]
public class AmmoDefinition : ItemDefinition
{
	public AmmoStats AmmoStats;

	[Validate("AmmoStats.Item does must match this item")]
	protected bool ValidateItem => this.AmmoStats.Item == this;
	[Display(20)]
	public float DamageAtRange => this.AmmoStats.Damage * this.AmmoStats.DamageAtRangeMult;

	[Display(26)]
	public string[] AiAccuracySpread
	{
		get
		{
			// Samples the spread curve at 0, 25, 50, 75 and 100% of Range, rounded to whole
			// numbers. Range 80 gives lines such as "20m: 3°".
			return new string[]
			{
				$"0m: {this.AmmoStats.AiAccuracySpread.Evaluate(0.0f):0.}°",
				$"{this.AmmoStats.Range * 0.25f:0.}m: {this.AmmoStats.AiAccuracySpread.Evaluate(0.25f):0.}°",
				$"{this.AmmoStats.Range * 0.50f:0.}m: {this.AmmoStats.AiAccuracySpread.Evaluate(0.50f):0.}°",
				$"{this.AmmoStats.Range * 0.75f:0.}m: {this.AmmoStats.AiAccuracySpread.Evaluate(0.75f):0.}°",
				$"{this.AmmoStats.Range * 1.00f:0.}m: {this.AmmoStats.AiAccuracySpread.Evaluate(1.00f):0.}°",
			};
		}
	}

	public override void GetStats(PropertySet result)
	{
		base.GetStats(result);
		this.AmmoStats.GetStats(result);
	}

	public override string ToString() => this.Name;
}
