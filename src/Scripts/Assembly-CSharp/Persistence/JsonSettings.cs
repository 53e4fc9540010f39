/*
 * Builds the single serializer setting used for saves. With Auto handling, type names are written
 * only where the runtime type differs from the declared one. Each named type passes through the
 * binder, which accepts save data and a few plain value types only. Members are picked like the
 * engine's serializer: public or [SerializeField] fields, plus members marked for JSON. An unknown
 * or rejected type raises a private exception, and the error handler catches it to skip only that
 * object, so the rest of the save still loads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// The JSON format of saved games: public and serialized fields like the engine's serialization, type names of save data only,
/// definitions and GUIDs as asset id text, enums by name. Data of a type no longer known (a removed mod's) is skipped.
/// </summary>
public static class JsonSettings
{
    private sealed class UnknownTypeException : JsonSerializationException
    {
        public UnknownTypeException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>Types named in a save must be save data (or the few plain values the data holds in object fields).</summary>
    private sealed class Binder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type;
            try
            {
                // A name the base binder can't resolve is rethrown as the private exception, so
                // HandleError can tell it apart from other failures.
                type = base.BindToType(assemblyName, typeName);
            }
            catch (JsonSerializationException e)
            {
                throw new UnknownTypeException($"Saved type {typeName} not found, skipping object", e);
            }

            // Example: a saved name of a Data subclass or of Vector3 binds, while any other
            // existing class is rejected and its object skipped.
            if (!typeof(Data).IsAssignableFrom(type) && !type.IsPrimitive && type != typeof(string) && type != typeof(Vector3)
                && type != typeof(Quaternion) && type != typeof(ObjectReference) && type != typeof(GameTime))
                throw new UnknownTypeException($"Saved type {type.Name} is not save data, skipping object");
            return type;
        }
    }

    private sealed class ContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var result = new List<MemberInfo>();
            foreach (var field in objectType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // [JsonProperty] always includes a field; otherwise the field must be public or
                // [SerializeField], and carry neither [NonSerialized] nor [JsonIgnore].
                if (field.IsDefined(typeof(JsonPropertyAttribute)) || (!field.IsNotSerialized && !field.IsDefined(typeof(JsonIgnoreAttribute))
                    && (field.IsPublic || field.IsDefined(typeof(SerializeField)))))
                    result.Add(field);
            }
            foreach (var property in objectType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Properties are saved only when they are marked with [JsonProperty].
                if (property.IsDefined(typeof(JsonPropertyAttribute)))
                    result.Add(property);
            }
            return result;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo field)
            {
                // Forced so that private [SerializeField] fields are both read and written;
                // readonly fields are still never set on load.
                property.Readable = true;
                property.Writable = !field.IsInitOnly;
            }
            // Members marked [JsonSkipDefaultValue] are left out of the file while they hold their
            // default value.
            if (member.IsDefined(typeof(JsonSkipDefaultValueAttribute)))
                property.DefaultValueHandling = DefaultValueHandling.Ignore;
            return property;
        }
    }

    /// <summary>
    /// Replace gives loaded collections and objects fresh instances instead of merging into those
    /// made by constructors. Null values are not written, and unknown JSON members are ignored on
    /// read.
    /// </summary>
    public static readonly JsonSerializerSettings Save = new JsonSerializerSettings
    {
        Formatting = Formatting.Indented,
        TypeNameHandling = TypeNameHandling.Auto,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
        SerializationBinder = new Binder(),
        ContractResolver = new ContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        NullValueHandling = NullValueHandling.Ignore,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Error,
        Error = HandleError,
        Converters = new List<JsonConverter>
        {
            new GUIDJsonConverter(),
            new DefinitionJsonConverter(),
            new PropertySetConverter(),
            new GameTimeConverter(),
            new DynamicValueConverter(),
            new Vector3JsonConverter(),
            new QuaternionJsonConverter(),
            new StringEnumConverter(),
        },
    };

    private static void HandleError(object sender, ErrorEventArgs args)
    {
        // Skip just the object of the unknown type, where the error started, and keep reading the rest.
        if (args.CurrentObject != args.ErrorContext.OriginalObject)
            return;
        // The unknown-type exception may arrive wrapped in other exceptions, so the whole inner
        // chain is searched.
        for (var e = args.ErrorContext.Error; e != null; e = e.InnerException)
        {
            if (e is UnknownTypeException)
            {
                Debug.LogWarning(e.Message);
                // Marking the error handled lets reading continue past this object; any other
                // error stays unhandled and still propagates.
                args.ErrorContext.Handled = true;
                return;
            }
        }
    }
}
