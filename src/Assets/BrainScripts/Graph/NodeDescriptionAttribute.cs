/*
 * Marks a node class with a display name and description; each is null when omitted.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class NodeDescriptionAttribute : Attribute
{
	public string Name;
	public string Description;

	public NodeDescriptionAttribute(string name = default, string description = default)
	{
		this.Name = name;
		this.Description = description;
	}
}
