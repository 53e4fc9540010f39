/*
 * Serializable map position made of a 2D point and a level; both Equals overloads go through ==,
 * which uses Unity's Vector2 equality and so tolerates tiny differences in position.
 */
using System;
using UnityEngine;


[Serializable]
public struct DrillshipMapPosition : IEquatable<DrillshipMapPosition>
{
	public Vector2 position;
	public int level;

	public override bool Equals(object obj)
	{
		return obj is DrillshipMapPosition position && position == this;
	}

	public bool Equals(DrillshipMapPosition other)
	{
		return other == this;
	}

	public override int GetHashCode()
	{
		// System.HashCode is seeded per process, so hash values are not stable across runs and
		// must not be saved.
		return HashCode.Combine(position, level);
	}
	
	public static bool operator ==(DrillshipMapPosition a, DrillshipMapPosition b)
	{
		return a.position == b.position && a.level == b.level;
	}
	
	public static bool operator !=(DrillshipMapPosition a, DrillshipMapPosition b)
	{
		return !(a == b);
	}

	public override string ToString()
	{
		return $"{position}, {level}";
	}
}
