/*
 * Underground material asset holding a debug colour, a localized name, a temperature, a travel
 * speed and a navmesh area index. Only the name goes through localization.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Island/Cell Material", order = 1)]
public class CellMaterial : Definition
{
	public Color DebugColor = Color.magenta;
	[LocalizedStringFormat("material.{0}", "Name of underground material")]
	public LocalizedString MaterialName = LocalizedString.Null;
	public float Temperature = 20.0f;
	public float TravelSpeed = 1.0f;
	[NavMeshArea]
	public int NavMeshArea = 0;

	protected override void Localize(LocalizationProcessor handler)
	{
		handler.Process(ref MaterialName);
	}
}
