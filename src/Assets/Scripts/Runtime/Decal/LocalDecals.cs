/*
 * Maps decal packs, which are folders under a "Decals" directory in persistent data, and the .jpg,
 * .jpeg and .png files inside them to numeric IDs, and stores each mapping as name pairs through
 * DecalConfigFile. LocalDecals reads the root config into a pack dictionary on first use, and each
 * LocalDecalPack reads its own folder's config on first access. Rebuild and RefreshDecalPacks
 * bring those maps in line with the file system: they drop entries whose file or folder is gone,
 * give new ones IDs, and save the config when they added or removed anything. LocalDecals.Load
 * turns a pack ID and a decal ID into a file for a DecalResource, and sets the error texture at
 * any failed step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Internals;
using UnityEngine;

public readonly struct LocalDecalPack
{
	public readonly ulong Id;
	public readonly string Name;
	public readonly string Path;
	/// <summary>
	/// Load assigns to members of this readonly field, so DecalLookup must be a reference type, and
	/// every copy of this struct shares one lookup and its loaded state.
	/// </summary>
	private readonly DecalLookup m_lookup;


	public bool IsLoaded => m_lookup.IsLoaded;


	public DictionaryReader<ushort, DecalLookup.Decal> Decals
	{
		get
		{
			Load(false);
			return m_lookup;
		}
	}


	private static readonly ArrayReader<string> m_allowedExtensions = new string[]
	{
		".jpg",
		".jpeg",
		".png"
	};


	public LocalDecalPack(ulong id, string name, string path)
	{
		Id = id;
		Name = name;
		Path = path;
		m_lookup = new DecalLookup();
	}


	/// <summary>
	/// Without force, the config is read only on the first call. IsLoaded is set before reading.
	/// Keys above ushort.MaxValue are logged and skipped. Each decal path is built by joining the
	/// pack folder and the stored file name.
	/// </summary>
	public void Load(bool force)
	{
		if (force || !m_lookup.IsLoaded)
		{
			m_lookup.Clear();
			m_lookup.IsLoaded = true;
			var elements = DecalConfigFile.LoadNamePairs(Path);
			foreach (var elem in elements)
			{
				if (elem.Key > ushort.MaxValue)
				{
					Debug.LogError($"Decal ID: {elem.Key} bigger than {ushort.MaxValue}, decal: {elem.Value}, decal pack: {Path}");
					continue;
				}
				m_lookup[(ushort)elem.Key] = new DecalLookup.Decal { Name = elem.Value, Path = System.IO.Path.Combine(Path, elem.Value) };
			}
		}
	}


	public bool TryGetDecal(ushort decalId, out string name, out string path)
	{
		Load(false);
		if (m_lookup.TryGetValue(decalId, out DecalLookup.Decal decal))
		{
			name = decal.Name;
			path = decal.Path;
			return true;
		}
		name = null;
		path = null;
		return false;
	}


	/// <summary>
	/// Reconciles the loaded IDs with the folder contents. Files that are still present keep their
	/// IDs, IDs whose file is gone are removed, and new files get IDs after the highest existing
	/// one. Example: with IDs 0, 1 and 3, the file for ID 1 deleted, and two new files, ID 1 is
	/// removed and the new files get 4 and 5. Returns true only when it saved.
	/// </summary>
	public bool Rebuild()
	{
		Load(false);
		if (!FileSystemHelpers.TryGetFiles(Path, out string[] files))
			return false;

		var validNames = new Dictionary<string, string>(files.Length);
		foreach (string path in files)
		{
			string name = System.IO.Path.GetFileName(path);
			if (IsDecalFile(name))
				validNames.Add(path, name);
		}

		int idCapacity = Decals.Count;
		var idsToRemove = new ArrayList<ushort>(idCapacity);
		ushort lastDecalId = 0;
		foreach (var i in Decals)
		{
			// The counter ends one past the highest ID. If 65535 is in use, 65536 wraps to 0 in
			// the ushort cast.
			lastDecalId = (ushort)Math.Max(lastDecalId, i.Key + 1);
			if (!validNames.Remove(i.Value.Path))
				idsToRemove.Add(i.Key);
		}
		foreach (ushort id in idsToRemove)
		{
			m_lookup.Remove(id);
		}

		foreach (var e in validNames)
		{
			// Skips IDs still held by kept decals, which can come up after the counter wraps.
			while (m_lookup.ContainsKey(lastDecalId))
			{
				lastDecalId++;
			}
			m_lookup.Add(lastDecalId++, new DecalLookup.Decal { Name = e.Value, Path = e.Key }); // e.Value is the name, take it out so we wont have to access file system again
		}

		// Matched paths were removed from validNames above, so any entries left are the newly
		// added files.
		if (idsToRemove.Count > 0 || validNames.Count > 0)
		{
			// Only names are saved, sorted by ID. Load rebuilds each full path from the folder.
			DecalConfigFile.Save(Path, Decals.Select(s => new KeyValuePair<ulong, string>(s.Key, s.Value.Name)).OrderBy(s => s.Key).ToArray());
			return true;
		}
		return false;
	}


	/// <summary>
	/// Rejects names that start with a dot. The extension check ignores case, so "A.PNG" passes.
	/// </summary>
	private static bool IsDecalFile(string name)
	{
		if (name.StartsWith("."))
			return false;

		foreach (var extension in m_allowedExtensions)
		{
			if (name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				return true;
		}
		return false;
	}
}

public static class LocalDecals
{
	private static Dictionary<ulong, LocalDecalPack> m_packs;
	public static readonly string Root = System.IO.Path.Combine(Application.persistentDataPath, "Decals");
	/// <summary>
	/// Lets a non-forced RefreshDecalPacks scan the directory only once for the lifetime of this
	/// static state.
	/// </summary>
	private static bool m_decalPacksRefreshed = false;


	public static DictionaryReader<ulong, LocalDecalPack> Packs
	{
		get
		{
			LoadRootConfig();
			return m_packs;
		}
	}


	/// <summary>
	/// Each failure (unknown pack, unknown decal, missing file, failed Replace) sets the error
	/// texture on the output and logs the IDs involved.
	/// </summary>
	public static void Load(ulong decalPackId, ushort decalId, DecalResource outputDecal, Texture2D error)
	{
		LoadRootConfig();
		if (!TryGetDecalPack(decalPackId, out var pack))
		{
			outputDecal.SetErrorTexture(error);
			Debug.LogError($"Decal pack not found, ID: {decalPackId}");
			return;
		}
		if (!pack.TryGetDecal(decalId, out string name, out string path))
		{
			outputDecal.SetErrorTexture(error);
			Debug.LogError($"Decal with ID: {decalId} does not exists, decal pack id: {decalPackId}, decal pack: {pack.Path},");
			return;
		}
		if (!File.Exists(path))
		{
			outputDecal.SetErrorTexture(error);
			Debug.LogError($"Decal file not found, decal ID: {decalId}, decal pack id: {decalPackId}, decal pack: {pack.Path}, decal path: {path}");
			return;
		}
		if (!outputDecal.Replace(path))
		{
			outputDecal.SetErrorTexture(error);
			Debug.LogError($"Decal file cannot be loaded, decal ID: {decalId}, decal pack id: {decalPackId}, decal pack: {pack.Path}, decal path: {path}");
			return;
		}
	}

	public static bool TryGetDecalPack(ulong decalPackId, out LocalDecalPack pack)
	{
		LoadRootConfig();
		// A miss triggers one non-forced refresh. After that first refresh, misses return false
		// without scanning the directory again.
		return m_packs.TryGetValue(decalPackId, out pack) || (RefreshDecalPacks(false) && m_packs.TryGetValue(decalPackId, out pack));
	}


	public static bool RefreshDecalPacks(bool force)
	{
		if (force || !m_decalPacksRefreshed)
		{
			// The flag is set before the directory listing, so a failed listing still uses up the
			// single non-forced refresh. The return value is true whenever the scan ran, even if
			// nothing changed.
			m_decalPacksRefreshed = true;
			if (!FileSystemHelpers.TryGetDirectories(Root, out var dirs))
				return false;

			LoadRootConfig();
			var decalDirs = new HashSet<string>(dirs);

			int packCapacity = m_packs.Count;
			var packIdsToRemove = new ArrayList<ulong>(packCapacity);
			foreach (var i in m_packs)
			{
				if (!decalDirs.Remove(i.Value.Name))
					packIdsToRemove.Add(i.Key);
			}
			foreach (ulong id in packIdsToRemove)
			{
				m_packs.Remove(id);
			}


			foreach (string path in decalDirs)
			{
				string name = System.IO.Path.GetFileName(path);
				// The pack ID is a hash of the folder name, so the same name gets the same ID on
				// each scan. Dictionary.Add throws if that ID is already a key.
				ulong nameId = Hash128.Compute(name).GetHashLong();
				m_packs.Add(nameId, new LocalDecalPack(nameId, name, path));
			}

			if (packIdsToRemove.Count > 0 || decalDirs.Count > 0)
			{
				DecalConfigFile.Save(Root, m_packs.Select(s => new KeyValuePair<ulong, string>(s.Key, s.Value.Name)).OrderBy(s => s.Key).ToArray());
			}
			return true;
		}
		return false;
	}


	private static void LoadRootConfig()
	{
		// The root config is read only while m_packs is null. If the file lists the same ID twice,
		// the indexer keeps the last pair.
		if (m_packs == null)
		{
			var elements = DecalConfigFile.LoadNamePairs(Root);
			m_packs = new Dictionary<ulong, LocalDecalPack>(elements.Length);
			foreach (var elem in elements)
				m_packs[elem.Key] = new LocalDecalPack(elem.Key, elem.Value, System.IO.Path.Combine(Root, elem.Value));
		}
	}
}
