/*
 * Item definition whose variant count equals its preview module count.
 */
using UnityEngine;

public class BreachReplacementItemDefinition : ItemDefinition
{
	public GridModule[] PreviewModules = EmptyArray<GridModule>.Value;

	public override int VariantCount
	{
		get => PreviewModules.Length;
	}
}
