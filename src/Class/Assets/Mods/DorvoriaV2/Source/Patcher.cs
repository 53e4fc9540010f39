/*
 * Applies JSON patches to runtime asset definitions with Json.NET. Apply reads a top-level object
 * keyed by asset GUID strings. PatchContainerConverter resolves each key to a definition, records
 * it in PatchResults and populates that definition in place from the nested object. Every
 * serializer shares PatcherJsonSettings. Its contract resolver works on serialized fields,
 * including private ones, and fills structs in place. Its binder limits which "$type" names may
 * load, and its error handler skips objects whose type fails to bind so the remaining values still
 * apply. The converters here only read; writing throws.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public class PatchContainerConverter : JsonConverter
{
    public override bool CanWrite
    {
        get { return false; }
    }

    public override bool CanConvert(System.Type objectType)
    {
        return objectType == typeof(PatchResults);
    }

    /// <summary>
    /// Patch entries are added to the caller's PatchResults when one is passed in; otherwise a new
    /// list is created.
    /// </summary>
    public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (!existingValue.TryCast<object, PatchResults>(out var patch))
        {
            patch = new PatchResults();
        }

        reader.Check(JsonToken.StartObject);

        // we expect object = { guid: { propertiesToBePatched } }
        while (reader.ReadWithoutComments() && reader.TokenType != JsonToken.EndObject)
        {
            reader.Check(JsonToken.PropertyName);
            var propertyName = (string) reader.Value;
            // Moves from the GUID key to its value, which must be an object of fields to patch.
            reader.Read();
            
            reader.Check(JsonToken.StartObject);

            // Unknown GUIDs, or GUIDs with no loaded definition, are logged. Skip then consumes
            // the whole nested object so the loop resumes at the next key.
            if (TryParseElement(propertyName, out var element))
            {
                patch.Add(element);
                // Passes the same serializer on, so nested values keep the shared converters,
                // binder and error handler.
                Patcher.ApplyFragment(reader, element.Asset, serializer);
            }
            else
            {
                UnityEngine.Debug.LogWarning("Content patch skipped, asset not found: " + propertyName);
                reader.Skip();
            }
        }

        return patch;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new System.NotSupportedException();
    }

    public bool TryParseElement(string propertyName, out PatchElement element)
    {
        // TryParse writes straight into element.AssetId. Any failure resets the whole element to
        // default.
        if (GUID.TryParse(propertyName, out element.AssetId) &&
            RuntimeAssetDatabase.TryGetDefinition<Definition>(element.AssetId, out var definition))
        {
            element.Asset = definition;
            return true;
        }

        element = default;
        return false;
    }
}


public static class Patcher
{
    /// <summary>
    /// A new serializer is built on each call, but every one shares the static settings, including
    /// the same converter, resolver and binder instances.
    /// </summary>
    public static JsonSerializer CreateSerializer() { return JsonSerializer.Create(PatcherJsonSettings.Settings); }

    /// <summary>
    /// Populate writes into the existing target, so fields absent from the fragment keep their
    /// current values.
    /// </summary>
    public static void ApplyFragment(JsonReader reader, object target, JsonSerializer serializer = null)
    {
        (serializer ?? CreateSerializer()).Populate(reader, target);
    }

    public static void ApplyFragment(string jsonPatchFragment, object target, JsonSerializer serializer = null)
    {
        using(var reader = new JsonTextReader(new StringReader(jsonPatchFragment)))
        {
            ApplyFragment(reader, target, serializer);
        }
    }

    public static PatchResults Apply(JsonReader jsonReader)
    {
        // Deserializing to PatchResults goes through PatchContainerConverter, whose CanConvert
        // matches exactly that type.
        return CreateSerializer().Deserialize<PatchResults>(jsonReader);
    }

    public static PatchResults Apply(string jsonPatch)
    {
        using(var reader = new JsonTextReader(new StringReader(jsonPatch)))
        {
            return Apply(reader);
        }
    }
}

public class PatcherJsonContractResolver : DefaultContractResolver
{
    // By default structs are flattened (serialized as all their properties in a JSON object) when
    // encountered as property, this prevents flattening of structs.
    protected override JsonObjectContract CreateObjectContract(System.Type objectType)
    {
        // StructConverter populates the member's current value, so struct fields left out of the
        // patch are kept.
        if (StructConverter.IsUserDefinedStruct(objectType))
        {
            var contract = base.CreateObjectContract(objectType);
            contract.Converter = new StructConverter();
            return contract;
        }

        return base.CreateObjectContract(objectType);
    }

    protected override System.Collections.Generic.IList<JsonProperty> CreateProperties(System.Type type, 
        MemberSerialization memberSerialization)
    {
        // Forces field-based serialization whatever the type's own attributes say, so members come
        // only from GetSerializableMembers.
        return base.CreateProperties(type, MemberSerialization.Fields);
    }

    // Allows serialisation of private fields
    protected override System.Collections.Generic.List<MemberInfo> GetSerializableMembers(System.Type objectType)
    {
        var fields = new System.Collections.Generic.List<MemberInfo>();

        // Only instance fields that pass IsSerialized are included, whether public or private.
        foreach (var field in objectType.GetInstanceFields(true))
        {
            if (field.IsSerialized())
            {
                fields.Add(field);
            }
        }

        return fields;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var jsonProperty = base.CreateProperty(member, memberSerialization);
        // A JsonDefaultValueHandlingAttribute on a field overrides the default-value handling for
        // that one property.
        var attr = (JsonDefaultValueHandlingAttribute)System.Attribute.GetCustomAttribute(member, 
            typeof(JsonDefaultValueHandlingAttribute));
        
        if (attr != null)
        {
            jsonProperty.DefaultValueHandling = attr.Handling;
        }
        
        return jsonProperty;
    }

    public class StructConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(System.Type objectType)
        {
            return IsUserDefinedStruct(objectType);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            serializer.Populate(reader, existingValue);
            return existingValue;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// DateTime, DateTimeOffset and decimal are value types that Json.NET reads as single
        /// values, so they are excluded along with primitives and enums.
        /// </summary>
        public static bool IsUserDefinedStruct(System.Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && 
                   type != typeof(System.DateTime) && type != typeof(System.DateTimeOffset) && type != typeof(decimal);
        }
    }
}

public static class PatcherJsonSettings
{
    public class JsonSerializationBinderException : JsonSerializationException
    {
        public JsonSerializationBinderException()
        {
        }

        public JsonSerializationBinderException(string message) : base(message)
        {
        }

        public JsonSerializationBinderException(string message,
            System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public class Binder : DefaultSerializationBinder
    {
        public static readonly Binder Instance = new Binder();

        /// <summary>
        /// Short type names listed here bind directly and skip both the base lookup and the
        /// allowed-type check. For example "$type": "DataUserColor" maps to DataUserColor.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, System.Type> Explicit = new System.Collections.Generic.Dictionary<string, System.Type>()
        {
            { typeof(DataUserColor).Name, typeof(DataUserColor) }
        };

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            if (!Explicit.TryGetValue(typeName, out var type))
            {
                try
                {
                    // A failed lookup is rethrown as JsonSerializationBinderException, which
                    // HandleErrors recognises and skips.
                    type = base.BindToType(assemblyName, typeName);
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning(e.ToString());
                    throw new JsonSerializationBinderException("Serialized type " + typeName + " not found, skipping object\r\n" + e.Message, e);
                }

                // Allowed types are Data subclasses, primitives, string, Quaternion, Vector3,
                // ObjectReference, GameObject and GameTime. Any other type throws the binder
                // exception, and a null type passes through unchanged.
                if (type != null && !type.Is<Data>() && !type.IsPrimitive && type != typeof(string) &&
                    type != typeof(Quaternion) && type != typeof(Vector3) && type != typeof(ObjectReference) &&
                    type != typeof(GameObject) && type != typeof(GameTime))
                {
                    var message = "Deserializing unsupported type " + type.Name + 
                        " from JSON, must inherit from 'Data' type or be primitive/string/Vector3/Quaternion/ObjectReference/GameObject/GameTime";
                    Debug.LogWarning(message);
                    throw new JsonSerializationBinderException(message + ", skipping object");
                }
            }

            return type;
        }
    }

    /// <summary>
    /// TypeNameHandling.Auto makes every "$type" go through the binder.
    /// MissingMemberHandling.Ignore lets patches carry unknown keys. NullValueHandling.Ignore means
    /// a JSON null leaves a field unchanged instead of clearing it.
    /// </summary>
    public static JsonSerializerSettings Settings = new JsonSerializerSettings
    {
        CheckAdditionalContent = false,
        Formatting = Formatting.Indented,
        PreserveReferencesHandling = PreserveReferencesHandling.None,
        ReferenceLoopHandling = ReferenceLoopHandling.Error,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore,
        FloatParseHandling = FloatParseHandling.Double,
        TypeNameHandling = TypeNameHandling.Auto,
        TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
        SerializationBinder = new Binder(),
        Error = HandleErrors,
        ContractResolver = new PatcherJsonContractResolver(),
        Converters = new System.Collections.Generic.List<JsonConverter>
        {
            new PatchContainerConverter(),
            new GameTimeConverter(),
            new DynamicValueConverter(),
            new GUIDJsonConverter(),
            new PropertySetConverter(),
            new DefinitionJsonConverter(),
            new StringEnumConverter(),
            new Vector3JsonConverter(),
            new QuaternionJsonConverter()
        }
    };

    private static void HandleErrors(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
    {
        // Ignore any type loading errors from the TypeNameHandle.Auto directives. Just apply
        // the values we are able to load and skip over any errors.
        if (args.CurrentObject == args.ErrorContext.OriginalObject &&
            args.ErrorContext.Error.InnerExceptionsAndSelf().OfType<JsonSerializationBinderException>().Any())
        {
            args.ErrorContext.Handled = true;
        }
    }
}

public class PatchResults : System.Collections.Generic.List<PatchElement>
{
    public PatchResults(): base() { }
}
