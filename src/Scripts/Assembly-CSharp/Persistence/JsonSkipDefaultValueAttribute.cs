using System;

/// <summary>The field is left out of the save while it holds its default value.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class JsonSkipDefaultValueAttribute : Attribute { }
