/*
 * Newtonsoft converters for the save format. GUIDs, definitions and property sets are written as
 * asset id text and looked up again in the asset databases when read. A reference that no longer
 * resolves reads back as null, or is skipped with a warning, instead of failing the load. Game
 * time, dynamic values, vectors and rotations are written in a compact shape of their own.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>Writes a GUID as its 32 hexadecimal digits.</summary>
public class GUIDJsonConverter : JsonConverter<GUID>
{
    public override void WriteJson(JsonWriter writer, GUID value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

    public override GUID ReadJson(JsonReader reader, Type objectType, GUID existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A JSON null gives the default GUID; any other token is cast to a string and handed to
        // GUID.Parse.
        return reader.TokenType == JsonToken.Null ? default : GUID.Parse((string)reader.Value);
    }
}

/// <summary>Writes a definition as its asset id and finds it again by the id (null, with a warning, when it is gone).</summary>
public class DefinitionJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => typeof(Definition).IsAssignableFrom(objectType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Anything other than a non-null definition, including a value of another type, is written
        // as JSON null.
        if (value is Definition definition && definition != null)
            writer.WriteValue(definition.AssetId.ToString());
        else
            writer.WriteNull();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return null;
        var assetId = GUID.Parse((string)reader.Value);
        var definition = Find(assetId);
        // The asset found must also fit the declared type: an id that now names another kind of
        // definition reads back as null.
        if (definition == null || !objectType.IsInstanceOfType(definition))
        {
            Debug.LogWarning($"Saved {objectType.Name} not found: {assetId}");
            return null;
        }
        return definition;
    }

    /// <summary>
    /// Overridable lookup; this base version searches only the runtime asset database.
    /// </summary>
    protected virtual Definition Find(GUID assetId) => RuntimeAssetDatabase.TryGetDefinition(assetId, out Definition definition) ? definition : null;
}

/// <summary>Definition that may also be created at runtime (a decal downloaded or made by the player), loaded again by its id.</summary>
public class DynamicDefinitionJsonConverter : DefinitionJsonConverter
{
    /// <summary>
    /// Built-in assets are tried first, and only an id they lack is looked up among dynamic
    /// definitions; a dynamic result that is not a Definition gives null.
    /// </summary>
    protected override Definition Find(GUID assetId) => base.Find(assetId) ?? DynamicAssetDatabase.LoadDynamicDefinition(assetId) as Definition;
}

/// <summary>
/// Writes a property set (or a reader of one) as an object of values by property asset id: numbers, texts, or definitions
/// by asset id.
/// </summary>
public class PropertySetConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType == typeof(PropertySet) || objectType == typeof(PropertySetReader);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Both accepted types go through a reader, so a null set reaching this point writes as an
        // empty object.
        var set = value is PropertySetReader reader ? reader : new PropertySetReader((PropertySet)value);
        writer.WriteStartObject();
        foreach (var item in set.Items)
        {
            // Items without a property have no key to be written under, so they are left out.
            if (item.Property == null)
                continue;
            writer.WritePropertyName(item.Property.AssetId.ToString());
            var propertyValue = item.PropertyValue;
            // Example: an Int 3 is written as 3, a Float 2.5 as 2.5, a definition object as its
            // asset id text, and any other object as null.
            if (propertyValue.Type == PropertyType.Int)
                writer.WriteValue(propertyValue.Int);
            else if (propertyValue.Type == PropertyType.Float)
                writer.WriteValue(propertyValue.Float);
            else if (propertyValue.Type == PropertyType.String)
                writer.WriteValue(propertyValue.String);
            else if (propertyValue.ObjectValue is Definition definition && definition != null)
                writer.WriteValue(definition.AssetId.ToString());
            else
                writer.WriteNull();
        }
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
            return objectType == typeof(PropertySetReader) ? (object)PropertySetReader.EmptySet : null;

        // Reading into an existing set clears it and refills the same instance rather than
        // creating a new one.
        var result = existingValue as PropertySet ?? new PropertySet();
        result.Clear();
        foreach (var pair in JObject.Load(reader))
        {
            // Keys are property asset ids; a property missing from the database is skipped with a
            // warning, and the rest of the set still loads.
            if (!RuntimeAssetDatabase.TryGetDefinition(GUID.Parse(pair.Key), out Property property))
            {
                Debug.LogWarning($"Saved property not found: {pair.Key}");
                continue;
            }

            // Values are converted to the property's current type: a saved 2.6 for an Int property
            // becomes 3 through Convert's rounding, and the text "7" becomes 7. Tokens of any
            // other JSON type are ignored.
            var token = pair.Value;
            // Object properties accept only an asset id string that names a known definition;
            // anything else is dropped without a warning.
            if (property.Type == PropertyType.Object)
            {
                if (token.Type == JTokenType.String && RuntimeAssetDatabase.TryGetDefinition(GUID.Parse((string)token), out Definition definition))
                    result.Set(property, definition);
            }
            else if (token.Type == JTokenType.Integer)
                result.Set(property, PropertyValue.FromInt((int)token).Convert(property.Type));
            else if (token.Type == JTokenType.Float)
                result.Set(property, PropertyValue.FromFloat((float)token).Convert(property.Type));
            else if (token.Type == JTokenType.String)
                result.Set(property, PropertyValue.FromString((string)token).Convert(property.Type));
        }
        // When a reader was asked for, the filled set is wrapped in a new reader.
        return objectType == typeof(PropertySetReader) ? (object)new PropertySetReader(result) : result;
    }
}

/// <summary>Writes a game time as its seconds.</summary>
public class GameTimeConverter : JsonConverter<GameTime>
{
    public override void WriteJson(JsonWriter writer, GameTime value, JsonSerializer serializer) => writer.WriteValue(value.Value);

    public override GameTime ReadJson(JsonReader reader, Type objectType, GameTime existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // The token is converted with invariant culture, so both a number and a numeric string
        // read back as seconds.
        return new GameTime(Convert.ToSingle(reader.Value, System.Globalization.CultureInfo.InvariantCulture));
    }
}

/// <summary>Writes a dynamic value as its type name and value; the value is read back as JSON and turned into its type by <see cref="DynamicValue.Load"/>.</summary>
public class DynamicValueConverter : JsonConverter<DynamicValue>
{
    public override void WriteJson(JsonWriter writer, DynamicValue value, JsonSerializer serializer)
    {
        // Written as an object with Type and Value; the value is serialized by its runtime type,
        // and a null value becomes JSON null.
        writer.WriteStartObject();
        writer.WritePropertyName(nameof(DynamicValue.Type));
        writer.WriteValue(value.Type);
        writer.WritePropertyName(nameof(DynamicValue.Value));
        serializer.Serialize(writer, value.Value, value.Value?.GetType());
        writer.WriteEndObject();
    }

    public override DynamicValue ReadJson(JsonReader reader, Type objectType, DynamicValue existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);
        var value = obj[nameof(DynamicValue.Value)];
        // The value stays a raw JSON token, and it is null when the entry is missing or null.
        return new DynamicValue { Type = (string)obj[nameof(DynamicValue.Type)], Value = value == null || value.Type == JTokenType.Null ? null : value };
    }
}

/// <summary>Writes a vector as its three components only.</summary>
public class Vector3JsonConverter : JsonConverter<Vector3>
{
    public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
    {
        // A hand-built JObject writes exactly these three fields and nothing else.
        new JObject { ["x"] = value.x, ["y"] = value.y, ["z"] = value.z }.WriteTo(writer);
    }

    public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);
        // Every component must be present; a missing one makes the float cast throw.
        return new Vector3((float)obj["x"], (float)obj["y"], (float)obj["z"]);
    }
}

/// <summary>Writes a rotation as its four components only.</summary>
public class QuaternionJsonConverter : JsonConverter<Quaternion>
{
    public override void WriteJson(JsonWriter writer, Quaternion value, JsonSerializer serializer)
    {
        new JObject { ["x"] = value.x, ["y"] = value.y, ["z"] = value.z, ["w"] = value.w }.WriteTo(writer);
    }

    public override Quaternion ReadJson(JsonReader reader, Type objectType, Quaternion existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var obj = JObject.Load(reader);
        return new Quaternion((float)obj["x"], (float)obj["y"], (float)obj["z"], (float)obj["w"]);
    }
}
