using System;
using Newtonsoft.Json;

/// <summary>
/// How content patches treat the field's default value (see <see cref="PatcherJsonContractResolver"/>)
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class JsonDefaultValueHandlingAttribute : Attribute
{
	public readonly DefaultValueHandling Handling;

	public JsonDefaultValueHandlingAttribute(DefaultValueHandling handling)
	{
		Handling = handling;
	}
}
