/// <summary>
/// Asset changed by a content patch: its id and the loaded asset
/// </summary>
public struct PatchElement
{
	public GUID AssetId;
	public Definition Asset;
}
