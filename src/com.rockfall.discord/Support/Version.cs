/*
 * A four-part version that compares by packing its parts into one 64-bit number, with Major
 * highest, so ordering goes by Major, then Minor, Build and Revision. Parse reads dot-separated
 * text leniently. The constants are metadata strings that none of the struct's methods use.
 */
using System;

[Serializable]
public struct Version : IComparable, IComparable<Version>
{
	public const string AssemblyVersion = "1.0.0.0";
	public const string AssemblyFileVersion = "1.0.65535.0";
	public const string Company = "DefaultCompany";
	public const string Product = "Dorvoria";
	public const string Configuration = "Release, MONO: NetStandard20";
	public const string Trademark = "";
	public const string Copyright = "Copyright © 2018";
	public const string Culture = "";
	public const string VersionName = "EarlyAccess";

	public ushort Major;
	public ushort Minor;
	public ushort Build;
	public ushort Revision;

	public ulong Number => ((ulong)Major << 48) | ((ulong)Minor << 32) | ((ulong)Build << 16) | (ulong)Revision;

	public Version (ushort major, ushort minor, ushort build, ushort revision)
	{
		Major = major;
		Minor = minor;
		Build = build;
		Revision = revision;
	}

	public int CompareTo (Version other)
	{
		return Number.CompareTo(other.Number);
	}

	int IComparable.CompareTo (object obj)
	{
		// Null sorts before every Version; a non-Version argument throws.
		if (obj == null)
		{
			return 1;
		}
		else if (obj is Version v)
		{
			return CompareTo(v);
		}
		else
		{
			throw new ArgumentException("Object is not a Version");
		}
	}

	public static Version Parse (string versionString)
	{
		Version version;
		var parts = versionString.Split('.');
		version.Major = Parse(parts, 0, 1);
		version.Minor = Parse(parts, 1);
		version.Build = Parse(parts, 2);
		version.Revision = Parse(parts, 3);
		return version;
	}

	private static ushort Parse (string[] parts, int index, ushort defaultValue = 0)
	{
		// Values above 65535 or with a minus sign fail TryParse and fall back to the default.
		return (parts.Length <= index || !ushort.TryParse(parts[index], out var part)) ? defaultValue : part;
	}

	public static bool operator < (Version left, Version right)
	{
		return left.Number < right.Number;
	}

	public static bool operator > (Version left, Version right)
	{
		return left.Number > right.Number;
	}

	public static bool operator <= (Version left, Version right)
	{
		return left.Number <= right.Number;
	}

	public static bool operator >= (Version left, Version right)
	{
		return left.Number >= right.Number;
	}

	/// <summary>
	/// Any value printed by this method parses back to the same value.
	/// </summary>
	public override string ToString () => $"{Major}.{Minor}.{Build}.{Revision}";
}
