/*
 * Builds and caches a network serializer for each type. NetworkSerializer<T>.Default is made once,
 * on first use, by NetworkSerializer.Create, unless Register has set it first. Create tries, in
 * turn: built-in values, value tuples of two to four items, INetworkSerializable types and enums.
 * It then tries factories registered for a base class, and last the Serialize/Deserialize pairs
 * found by reflection on [NetworkSerializerContainer] classes. It throws when none of these fits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rock.Text;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Value that writes itself to the network and reads itself back.</summary>
public interface INetworkSerializable
{
    void Serialize(NetworkWriter writer);
    void Deserialize(NetworkReader reader);
}

/// <summary>Serializer of a base type that makes the serializers of the types derived from it.</summary>
public interface INetworkSerializerFactory<TBase>
{
    NetworkSerializer<TDerived> CreateDerived<TDerived>() where TDerived : TBase;
}

/// <summary>Static class whose SerializeX(NetworkWriter, X) / DeserializeX(NetworkReader) pairs serialize X and the types derived from it.</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class NetworkSerializerContainerAttribute : Attribute { }

/// <summary>Data of a network call that carries nothing.</summary>
public struct EmptyNetworkData : INetworkSerializable
{
    /// <summary>
    /// Writes and reads nothing, so a call carrying it sends no payload bytes.
    /// </summary>
    public void Serialize(NetworkWriter writer) { }
    public void Deserialize(NetworkReader reader) { }
}

/// <summary>Writes and reads values of one type; <see cref="Default"/> is the one the network calls use.</summary>
public abstract class NetworkSerializer<T>
{
    private static NetworkSerializer<T> m_default;

    public static NetworkSerializer<T> Default
    {
        // A static field of a generic class is separate for each T, so every type caches its own
        // serializer after the first lookup.
        get => m_default ??= NetworkSerializer.Create<T>();
        internal set => m_default = value;
    }

    public abstract void Serialize(in T value, NetworkWriter writer);
    public abstract void Deserialize(out T value, NetworkReader reader);
}

/// <summary>The registry of the serializers: registered ones, built-in values, self-serializing types, factories of base
/// types and the methods of the [NetworkSerializerContainer] classes, in that order.</summary>
public static class NetworkSerializer
{
    /// <summary>
    /// Keys are base types; values are INetworkSerializerFactory of that type, invoked by
    /// reflection in Create.
    /// </summary>
    private static readonly Dictionary<Type, object> m_factories = new Dictionary<Type, object>();
    private static List<(Type Type, MethodInfo Write, MethodInfo Read)> m_containerMethods;

    public static void Register<T>(NetworkSerializer<T> serializer) => NetworkSerializer<T>.Default = serializer;

    public static void RegisterDynamic<T>(INetworkSerializerFactory<T> factory)
    {
        // Factories are found only by exact base class in Create's walk; a factory that is also a
        // serializer of T becomes T's own default.
        m_factories[typeof(T)] = factory;
        if (factory is NetworkSerializer<T> serializer)
            Register(serializer);
    }

    internal static NetworkSerializer<T> Create<T>()
    {
        var type = typeof(T);
        if (BuiltIn<T>() is NetworkSerializer<T> builtIn)
            return builtIn;
        // Value tuples of 2 to 4 items map to NetworkTupleSerializer with the same type arguments;
        // e.g. arity 3 picks index 1, NetworkTupleSerializer<,,>.
        if (type.IsGenericType && type.FullName.StartsWith("System.ValueTuple`") && type.GetGenericArguments().Length is int arity && arity >= 2 && arity <= 4)
            return (NetworkSerializer<T>)Activator.CreateInstance(new[] { typeof(NetworkTupleSerializer<,>), typeof(NetworkTupleSerializer<,,>), typeof(NetworkTupleSerializer<,,,>) }[arity - 2].MakeGenericType(type.GetGenericArguments()));
        if (typeof(INetworkSerializable).IsAssignableFrom(type))
            return new SelfSerializer<T>();
        // Enums go as a packed unsigned 64-bit value; e.g. -1 is cast unchecked to ulong.MaxValue
        // and read back as -1.
        if (type.IsEnum)
            return new Delegates<T>((w, v) => w.WritePackedUInt64(unchecked((ulong)Convert.ToInt64(v))), r => (T)Enum.ToObject(type, unchecked((long)r.ReadPackedUInt64())));
        // Walks base classes nearest first, so the closest registered factory wins; interfaces are
        // not walked.
        for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
        {
            if (m_factories.TryGetValue(baseType, out var factory))
                return (NetworkSerializer<T>)typeof(INetworkSerializerFactory<>).MakeGenericType(baseType).GetMethod("CreateDerived")
                    .MakeGenericMethod(type).Invoke(factory, null);
        }
        // Among container pairs whose type T can be assigned to, takes the fewest base-class steps
        // from T; e.g. for C : B : A with pairs for A and B, B at depth 1 beats A at depth 2.
        var methods = ContainerMethods().Where(m => m.Type.IsAssignableFrom(type)).OrderBy(m => Depth(type, m.Type)).FirstOrDefault();
        if (methods.Write != null)
            return new Delegates<T>((w, v) => methods.Write.Invoke(null, new object[] { w, v }), r => (T)methods.Read.Invoke(null, new object[] { r }));
        throw new NotSupportedException($"No network serializer for {type}");
    }

    private static int Depth(Type type, Type baseType)
    {
        int depth = 0;
        // Counts base-class steps up to baseType; when baseType is an interface it is never
        // reached, so the whole chain is counted.
        for (; type != null && type != baseType; type = type.BaseType) depth++;
        return depth;
    }

    private static object BuiltIn<T>()
    {
        // Switches on boxed default(T). A value type boxes to its runtime type and can match a
        // case. A reference type gives null, matches none and falls through to the type checks
        // below.
        switch ((object)default(T))
        {
            case bool _: return new Delegates<bool>((w, v) => w.WriteBool(v), r => r.ReadBool());
            case byte _: return new Delegates<byte>((w, v) => w.WriteByte(v), r => r.ReadByte());
            case sbyte _: return new Delegates<sbyte>((w, v) => w.WriteSByte(v), r => r.ReadSByte());
            case short _: return new Delegates<short>((w, v) => w.WriteInt16(v), r => r.ReadInt16());
            case ushort _: return new Delegates<ushort>((w, v) => w.WriteUInt16(v), r => r.ReadUInt16());
            case int _: return new Delegates<int>((w, v) => w.WriteInt32(v), r => r.ReadInt32());
            case uint _: return new Delegates<uint>((w, v) => w.WriteUInt32(v), r => r.ReadUInt32());
            case ulong _: return new Delegates<ulong>((w, v) => w.WritePackedUInt64(v), r => r.ReadPackedUInt64());
            case float _: return new Delegates<float>((w, v) => w.WriteFloat(v), r => r.ReadSingle());
            case Vector2 _: return new Delegates<Vector2>((w, v) => w.WriteVector2(v), r => r.ReadVector2());
            case Vector3 _: return new Delegates<Vector3>((w, v) => w.WriteVector3(v), r => r.ReadVector3());
            case Quaternion _: return new Delegates<Quaternion>((w, v) => w.WriteQuaternion(v), r => r.ReadQuaternion());
            case NetworkInstanceId _: return new Delegates<NetworkInstanceId>((w, v) => w.WriteNetworkId(v), r => r.ReadNetworkId());
            case StringSpan _: return new Delegates<StringSpan>((w, v) => w.WriteString(v.Span), r => new StringSpan(r.ReadString()));
        }
        var type = typeof(T);
        if (type == typeof(string)) return new Delegates<string>((w, v) => w.WriteString(v), r => r.ReadString());
        if (type == typeof(NetworkIdentity)) return new Delegates<NetworkIdentity>((w, v) => w.WriteNetworkIdentity(v), r => r.ReadNetworkIdentity());
        if (type == typeof(GameObject)) return new Delegates<GameObject>((w, v) => w.Write(v), r => r.ReadGameObject());
        return null;
    }

    private static List<(Type Type, MethodInfo Write, MethodInfo Read)> ContainerMethods()
    {
        // The reflection scan runs once; its list is reused for every later type.
        if (m_containerMethods != null)
            return m_containerMethods;
        m_containerMethods = new List<(Type Type, MethodInfo Write, MethodInfo Read)>();
        Type[] types;
        // When some types fail to load, the ones that did load are still scanned.
        try { types = typeof(NetworkSerializer).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        // Only the assembly holding NetworkSerializer is scanned.
        var containers = types.Where(t => t.IsDefined(typeof(NetworkSerializerContainerAttribute), false));
        foreach (var container in containers)
        {
            var methods = container.GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach (var write in methods.Where(m => m.Name.StartsWith("Serialize") && m.ReturnType == typeof(void)))
            {
                var parameters = write.GetParameters();
                // A write must be public static, return void, take (NetworkWriter, value) and not
                // be generic. Its read must be named Deserialize plus the same suffix, take only a
                // NetworkReader and return the value type; e.g. SerializeFoo pairs with
                // DeserializeFoo.
                if (parameters.Length != 2 || parameters[0].ParameterType != typeof(NetworkWriter) || write.IsGenericMethod)
                    continue;
                var valueType = parameters[1].ParameterType;
                var read = methods.FirstOrDefault(m => m.Name == "Deserialize" + write.Name.Substring("Serialize".Length) && !m.IsGenericMethod
                    && m.ReturnType == valueType && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(new[] { typeof(NetworkReader) }));
                // A write with no matching read is dropped.
                if (read != null)
                    m_containerMethods.Add((valueType, write, read));
            }
        }
        return m_containerMethods;
    }

    private sealed class Delegates<T> : NetworkSerializer<T>
    {
        private readonly Action<NetworkWriter, T> m_write;
        private readonly Func<NetworkReader, T> m_read;

        public Delegates(Action<NetworkWriter, T> write, Func<NetworkReader, T> read) { m_write = write; m_read = read; }

        public override void Serialize(in T value, NetworkWriter writer) => m_write(writer, value);
        public override void Deserialize(out T value, NetworkReader reader) => value = m_read(reader);
    }

    private sealed class SelfSerializer<T> : NetworkSerializer<T>
    {
        /// <summary>
        /// Casting to the interface boxes a value type, so Serialize works on a copy.
        /// </summary>
        public override void Serialize(in T value, NetworkWriter writer) => ((INetworkSerializable)value).Serialize(writer);

        public override void Deserialize(out T value, NetworkReader reader)
        {
            // A value type starts as default and is boxed so Deserialize fills the box, which is
            // then unboxed. A reference type needs a public parameterless constructor, or
            // Activator throws.
            object boxed = typeof(T).IsValueType ? default(T) : Activator.CreateInstance<T>();
            ((INetworkSerializable)boxed).Deserialize(reader);
            value = (T)boxed;
        }
    }
}
