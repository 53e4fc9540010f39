using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class PatcherReflection
{
	/// <summary>
	/// Instance fields of the type (public and private), with those declared by its base types when asked
	/// </summary>
	public static List<FieldInfo> GetInstanceFields(this Type type, bool includeBaseTypes)
	{
		var fields = new List<FieldInfo>();
		for (; type != null && type != typeof(object); type = includeBaseTypes ? type.BaseType : null)
		{
			fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
		}
		return fields;
	}

	/// <summary>
	/// True for a field Unity serializes: public or [SerializeField], not [NonSerialized], not read-only
	/// </summary>
	public static bool IsSerialized(this FieldInfo field)
	{
		return !field.IsStatic && !field.IsInitOnly && !field.IsNotSerialized &&
			(field.IsPublic || field.IsDefined(typeof(SerializeField), true));
	}

	/// <summary>
	/// The exception followed by its inner exceptions (all of them for an aggregate exception)
	/// </summary>
	public static IEnumerable<Exception> InnerExceptionsAndSelf(this Exception exception)
	{
		if (exception == null)
			yield break;

		yield return exception;
		if (exception is AggregateException aggregate)
		{
			foreach (var inner in aggregate.InnerExceptions)
				foreach (var e in inner.InnerExceptionsAndSelf())
					yield return e;
		}
		else
		{
			foreach (var e in exception.InnerException.InnerExceptionsAndSelf())
				yield return e;
		}
	}
}
