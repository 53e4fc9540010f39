/// <summary>What to upload to Steam Workshop: a new item when ItemId is 0, otherwise an update of that item.</summary>
public class WorkshopItemUpload
{
	public ulong ItemId;
	public string Title;
	public string Description;
	public string ChangeNote;
	public string Metadata;
	public string[] Tags;
	public string ContentPath;
	public string PreviewPath;
	/// <summary>
	/// Defaults to -1, which is none of Steam's visibility values.
	/// </summary>
	public int Visibility = -1;
	public ModId[] Dependencies;
}
