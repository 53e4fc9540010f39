/*
 * Sends a property item as its property definition, then a type byte, then a value whose encoding
 * the type picks; reading follows the same order.
 */
using UnityEngine.Networking;

public static partial class NetworkReaderWriterExtensions
{
    /// <summary>A property (as a definition) and its value by the value's type; objects go over as definitions.</summary>
    public static void SerializePropertyItem(this NetworkWriter writer, PropertyItem item)
    {
        writer.SerializeDefinition(item.Property);
        var value = item.PropertyValue;
        // The type byte goes before the value so the reader knows which read to use; a type
        // outside the four cases writes no value at all.
        writer.WriteByte((byte)value.Type);
        switch (value.Type)
        {
            case PropertyType.Int: writer.WriteInt32(value.Int); break;
            case PropertyType.Float: writer.WriteFloat(value.Float); break;
            case PropertyType.String: writer.WriteString(value.String); break;
            // An object that is not a Definition goes over as none, a zero asset id.
            case PropertyType.Object: writer.SerializeDefinition(value.Object as Definition); break;
        }
    }

    public static PropertyItem DeserializePropertyItem(this NetworkReader reader)
    {
        var property = reader.DeserializeDefinition() as Property;
        switch ((PropertyType)reader.ReadByte())
        {
            case PropertyType.Int: return new PropertyItem(property, reader.ReadInt32());
            case PropertyType.Float: return new PropertyItem(property, reader.ReadSingle());
            case PropertyType.String: return new PropertyItem(property, reader.ReadString());
            case PropertyType.Object: return new PropertyItem(property, PropertyValue.FromObject(reader.DeserializeDefinition()));
            // Any other type byte has nothing after it and reads back as a null value.
            default: return new PropertyItem(property, PropertyValue.Null);
        }
    }
}
