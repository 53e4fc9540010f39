/*
 * Holds the list of mod entries (ID, local folder, version, client requirement, title), saved as
 * JSON with Unity's JsonUtility. The comparisons on the struct go position by position, while
 * ModConfigCompareHelper checks set equality and ignores order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public struct ModConfig
{
	/// <summary>
	/// Marked SerializeField so that JsonUtility writes and reads this private array.
	/// </summary>
	[SerializeField] private Element[] m_mods;
	public static readonly ModConfig Empty = new ModConfig(EmptyArray<Element>.Value);

	public ArrayReader<Element> Mods => m_mods;


	[Serializable]
	public struct Element
	{
		public ulong Id;
		public string LocalDir;
		public long Version;
		public bool RequiredOnClients;
		public string Title;


		public ModId ModId => new ModId(Id, LocalDir, Title);


		public Element(ModId id, long version, string title, bool requiredOnClients)
		{
			Id = id.Id;
			LocalDir = id.LocalDir;
			Version = version;
			RequiredOnClients = requiredOnClients;
			// A null title falls back to the ID's debug name.
			Title = title ?? id.DebugName;
		}


		public override string ToString()
		{
			string id = Id.ToString();
			if (!string.IsNullOrEmpty(LocalDir))
				id += ", " + LocalDir;
			return $"{Title}, {id}, Version: {Version}, RequiredOnClients: {RequiredOnClients}";
		}
	}


	private ModConfig(Element[] mods)
	{
		m_mods = mods;
	}

	public static ModConfig Create(IEnumerable<Element> mods)
	{
		return new ModConfig(mods.ToArray());
	}


	public void SetTitle(int index, string title)
	{
		// The write goes into the array the struct refers to, so it also shows in every copy of
		// this ModConfig.
		m_mods[index].Title = title;
	}


	/// <summary>
	/// Order matters. Each ulong becomes a ModId with a null local dir before it is compared.
	/// </summary>
	public bool IsEqual(ArrayReader<ulong> mods)
	{
		if (mods.Count != m_mods.Length)
			return false;

		for (int i = 0; i < m_mods.Length; i++)
		{
			var e = m_mods[i];
			var other = new ModId(mods[i], (string)null);
			if (!e.ModId.Equals(other))
				return false;
		}

		return true;
	}

	public bool IsEqual(ModConfig other)
	{
		if (other.m_mods.Length != m_mods.Length)
			return false;

		for (int i = 0; i < m_mods.Length; i++)
		{
			var e = m_mods[i];
			var o = other.m_mods[i];
			// Differs from IsEqualWithoutVersion only in also requiring equal versions.
			if (!e.ModId.Equals(o.ModId) || e.Version != o.Version)
				return false;
		}

		return true;
	}

	public bool IsEqualWithoutVersion(ModConfig other)
	{
		if (other.m_mods.Length != m_mods.Length)
			return false;

		for (int i = 0; i < m_mods.Length; i++)
		{
			var e = m_mods[i];
			var o = other.m_mods[i];
			if (!e.ModId.Equals(o.ModId))
				return false;
		}

		return true;
	}

	public static ModId[] ToModIds(ArrayReader<Element> mods)
	{
		ModId[] modIds = new ModId[mods.Count];
		for (int i = 0; i < modIds.Length; i++)
			modIds[i] = mods[i].ModId;

		return modIds;
	}


	public static string Serialize(ModConfig config)
	{
		return JsonUtility.ToJson(config, true);
	}

	public static ModConfig Deserialize(string json)
	{
		var config = JsonUtility.FromJson<ModConfig>(json);
		// JSON without the "m_mods" field leaves null, which is replaced with an empty array so
		// Mods and the comparisons can use it.
		if (config.m_mods == null)
			config.m_mods = EmptyArray<Element>.Value;
		return config;
	}


	public static void Save(ModConfig config, string path)
	{
		File.WriteAllText(path, Serialize(config));
	}

	public static ModConfig Load(string path)
	{
		// A missing file gives Empty instead of an exception.
		if (!File.Exists(path))
			return ModConfig.Empty;

		string json = File.ReadAllText(path);
		return Deserialize(json);
	}


	public override string ToString()
	{
		if (m_mods.Length == 0)
			return "-no mods-";
		return m_mods.Select(s => string.Format("{0}, Version: {1}", s.ModId, s.Version)).JoinString(", ");
	}
}

public static class ModConfigCompareHelper
{
	private static HashSet<ModId> m_tmpMods = new HashSet<ModId>();

	/// <summary>
	/// Ignores order. Each config entry must remove one ID from the set filled from mods. Example:
	/// config [A, B] with mods [B, A] is true, but with mods [A, A] the set is {A}, removing B
	/// fails, and the result is false.
	/// </summary>
	public static bool IsEquivalent(this ModConfig config, ModId[] mods)
	{
		if (config.Mods.Count != mods.Length)
			return false;

		using (m_tmpMods.Temporary())
		{
			foreach (ModId mod in mods)
				m_tmpMods.Add(mod);

			foreach (ModConfig.Element entry in config.Mods)
			{
				if (!m_tmpMods.Remove(entry.ModId))
					return false;
			}
			return m_tmpMods.Count == 0;
		}
	}
}
