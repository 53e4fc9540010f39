/// <summary>
/// Where the editor tools find the content: set by the game's constants before anything reads them
/// </summary>
public static class EditorResources
{
	/// <summary>True in the modding SDK, false in the game project</summary>
	public static bool IsModSDK;

	/// <summary>Root folder of the content (Assets)</summary>
	public static string ContentRoot;

	/// <summary>Folder of the editor resources</summary>
	public static string Path;

	/// <summary>Cone mesh the gizmos draw as arrow heads; set by the editor tools</summary>
	public static UnityEngine.Mesh ConeMesh;
}
