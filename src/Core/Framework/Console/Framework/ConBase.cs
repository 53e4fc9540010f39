/*
 * Base of every console entry. The constructor validates the name, stores the name, description
 * and flags, and adds the instance to one static table keyed by the name as a CharSpan. Lookups of
 * typed text therefore go through TryGet. The ConVar overload of TryGet succeeds only when the
 * entry found can be cast to ConVar.
 */
using System;
using System.Collections.Generic;

public abstract class ConBase
{
	/// <summary>
	/// The value 512 is only the initial capacity; the table grows as entries are added.
	/// </summary>
	private static readonly Dictionary<CharSpan, ConBase> m_instances = new Dictionary<CharSpan, ConBase>(512);

	public readonly string    Name;
	public readonly string    Description;
	public readonly ConFlags  Flags;
	public readonly CharSpan  NameSpan;

	public static DictionaryReader<CharSpan, ConBase> Instances => m_instances;

	public abstract void Execute(in CommandArgs args);

	public ConBase(string name, string description, ConFlags flags)
	{
		if( !IsValidName(name) )
		{
			throw new InvalidOperationException("Name can contain only basic letters, numbers, understroke and dot. Name cannot start with number.");
		}

		Name = name;
		Description = description;
		Flags = flags;
		NameSpan = new CharSpan(name.ToCharArray());
		// Dictionary.Add throws on a duplicate key, so creating a second entry with an existing
		// name fails at this point.
		m_instances.Add(NameSpan, this);
	}

	public static bool TryGet(CharSpan name, out ConBase instance)
	{
		return m_instances.TryGetValue(name, out instance);
	}

	public static bool TryGet(CharSpan name, out ConVar varName)
	{
		varName = null;
		return m_instances.TryGetValue(name, out var tmp) && tmp.TryCast(out varName);
	}

	public static bool IsValidName(string name)
	{
		// An empty name is rejected here. A null name throws when Length is read.
		if (name.Length < 1)
			return false;

		//command name cant start with number
		var firstChar = name[0];
		if (firstChar >= '0' && firstChar <= '9')
			return false;

		// Examples: "r_fps" and "net.rate" pass; "3d" fails on its first character, and "net-rate"
		// fails on the '-'.
		for (int i = 0; i < name.Length; i++)
		{
			if (!IsValidCharacter(name[i]))
				return false;
		}

		return true;
	}

	static private bool IsValidCharacter(char c)
	{
		return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '_';
	}
}
