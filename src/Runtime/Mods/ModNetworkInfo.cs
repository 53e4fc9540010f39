using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Info about mod sent between client and server
/// </summary>
public struct ModNetworkInfo
{
	// NOTE: Do not localize these delimiters, serialized data is sent via steam API and is expected to be this exact format
	private const char m_modSeparator = ',';
	private static readonly char[] m_modSeparators = new char[] { m_modSeparator };
	private const char m_client = 'c';
	private const char m_server = 's';
	private const char m_clientServer = 'x';
	private static readonly char[] m_partSeparators = new char[] { m_client, m_server, m_clientServer, char.ToUpperInvariant(m_client), char.ToUpperInvariant(m_server), char.ToUpperInvariant(m_clientServer) };

	public ulong Id;
	public long Version;
	public bool RequiredOnClients;
	public ModMultiplayerMode Mode;

	public ModNetworkInfo(ulong modId, long version, bool requiredOnClients, ModMultiplayerMode mode)
	{
		Id = modId;
		Version = version;
		RequiredOnClients = requiredOnClients;
		Mode = mode;
	}

	public override string ToString()
	{
		return Serialize(this);
	}

	public static string Serialize(ModNetworkInfo info)
	{
		char mode = ModeToChar(info.Mode);
		mode = info.RequiredOnClients ? char.ToUpperInvariant(mode) : mode;
		return $"{info.Id}{mode}{info.Version}";
	}

	public static bool TryParse(string mod, out ModNetworkInfo info)
	{
		string[] parts = mod.Split(m_partSeparators, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length == 2 && ulong.TryParse(parts[0], out info.Id) && long.TryParse(parts[1], out info.Version))
		{
			char mode = mod[parts[0].Length];
			info.Mode = CharToMode(mode);
			info.RequiredOnClients = char.IsUpper(mode);
			return true;
		}
		info = default;
		return false;
	}

	private static char ModeToChar(ModMultiplayerMode mode)
	{
		switch (mode)
		{
			default:
			case ModMultiplayerMode.ClientServer:
				return m_clientServer;
			case ModMultiplayerMode.ServerOnly:
				return m_server;
			case ModMultiplayerMode.ClientOnly:
				return m_client;
		}
	}

	private static ModMultiplayerMode CharToMode(char c)
	{
		switch (char.ToLowerInvariant(c))
		{
			default:
			case m_clientServer:
				return ModMultiplayerMode.ClientServer;
			case m_server:
				return ModMultiplayerMode.ServerOnly;
			case m_client:
				return ModMultiplayerMode.ClientOnly;
		}
	}

	public static string Serialize(IEnumerable<ModNetworkInfo> items)
	{
		return items.Select(s => s.ToString()).JoinStringOrDefault(m_modSeparator.ToString(), "");
	}

	public static List<ModNetworkInfo> Deserialize(string str)
	{
		var result = new List<ModNetworkInfo>();
		Deserialize(str, result);
		return result;
	}

	public static void Deserialize(string str, List<ModNetworkInfo> result)
	{
		if (str == null)
			return;
		var parts = str.Split(m_modSeparators, StringSplitOptions.RemoveEmptyEntries);
		foreach (var part in parts)
		{
			if (TryParse(part, out ModNetworkInfo info))
			{
				result.Add(info);
			}
		}
	}

	/// <summary>
	/// Gets currently active mods in string format after mod loading has finished
	/// </summary>
	public static string SerializeActiveMods()
	{
		return Serialize(ModManager.ActiveMods.Where(s => s.Id.Id != 0).Select(mod => new ModNetworkInfo(mod.Id.Id, mod.Version, mod.RequiredOnClients, mod.Manifest.MultiplayerMode)));
	}

	/// <summary>
	/// Determines when the given list of synced mods allows multiplayer by comparing it to currently active list:<br/>
	/// - Mods configured for clients must be all present and match the version on active mods<br/>
	/// - Active mods after the list can not require clients to have any mod
	/// </summary>
	public static bool IsConfigurationCompatible(ArrayReader<ModNetworkInfo> mods)
	{
		int modIndex = 0;
		ListReader<Mod> activeMods = ModManager.ActiveMods;
		foreach (ModNetworkInfo info in mods)
		{
			if (info.RequiredOnClients) // Client-only mods don't need to be installed
			{
				// Must match
				if (!Contains(activeMods, info.Id, info.Version, ref modIndex))
				{
					return false;
				}
			}
		}

		// Remaining mods must not be in client or multiplayer mode
		for (; modIndex < activeMods.Count; modIndex++)
		{
			if (activeMods[modIndex].Manifest.MultiplayerMode != ModMultiplayerMode.ClientOnly)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks if the given mods list contains the given mod and version at the given index and all client-only mods skipped in its way
	/// </summary>
	private static bool Contains(ListReader<Mod> mods, ulong id, long version, ref int index)
	{
		while (index < mods.Count)
		{
			Mod mod = mods[index];
			if (mod.Id.Id == id) // Found match
			{
				index++;
				return mod.Version == version; // Return when version matches
			}

			// We can skip over client only mods until we find a match
			if (mod.Manifest.MultiplayerMode != ModMultiplayerMode.ClientOnly)
			{
				return false;
			}
			index++;
		}
		return false;
	}
}
