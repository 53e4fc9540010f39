using System;
using UnityEngine.Serialization;

/// <summary>
/// Mod manifest file, always located in /Mods/ModManifest.json
/// </summary>
[Serializable]
public struct ModManifest
{
	public string UniqueModId;
	public string Title;
	public string[] Tags;
	public string[] Assemblies;
	public ModRuntimeInitInfo[] RuntimeInit;
	public ModMultiplayerMode MultiplayerMode;
	public ModLoadGroup LoadGroup;
	public int LoadOrder;
	public string PersistentDirName;
	public string Version;
	public bool SkipContentPatches;


	[FormerlySerializedAs("AssetBundles")]
	public string[] DataBundles;
	public string[] MenuBundles;
	public ModMetaData[] Metadata;

	/// <summary>
	/// Creates a default manifest based on defaults
	/// </summary>
	public static ModManifest CreateDefault(ModId id)
	{
		var manifest = new ModManifest();
		return Validate(manifest);
	}

	/// <summary>
	/// Replaces null values with their defaults to guarantee manifest is always in a valid state
	/// </summary>
	public static ModManifest Validate(ModManifest manifest)
	{
		if (manifest.RuntimeInit == null)
		{
			manifest.RuntimeInit = EmptyArray<ModRuntimeInitInfo>.Value;
		}
		if (manifest.Metadata == null)
		{
			manifest.Metadata = EmptyArray<ModMetaData>.Value;
		}
		if (manifest.DataBundles == null)
		{
			manifest.DataBundles = EmptyArray<string>.Value;
		}
		if (manifest.MenuBundles == null)
		{
			manifest.MenuBundles = EmptyArray<string>.Value;
		}
		if (manifest.Tags == null)
		{
			manifest.Tags = EmptyArray<string>.Value;
		}
		if (manifest.Version == null)
		{
			manifest.Version = "1.0";
		}
		return manifest;
	}
}

[Serializable]
public struct ModMetaData
{
	public string Key;
	public string Value;

	public ModMetaData(string key, string value)
	{
		Key = key;
		Value = value;
	}
}
