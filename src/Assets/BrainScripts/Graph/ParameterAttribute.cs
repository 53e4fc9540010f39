using System;
using JetBrains.Annotations;

/// <summary>
/// Allows substituting variable by another variable of different name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
[MeansImplicitUse(ImplicitUseKindFlags.Assign)]
public class ParameterAttribute : Attribute
{
	public string Id;
	public string Name;

	public ParameterAttribute(string id = default, string name = default)
	{
		this.Id = id;
		this.Name = name;
	}
}
