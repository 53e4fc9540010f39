/// <summary>Data a mission or crew provides to the agents it controls.</summary>
public interface IData { }

/// <summary>Provider of data, queried by type with <see cref="MissionComponentExtensions.TryGetData{T}"/>.</summary>
public interface IDataProvider { }

public interface IDataProvider<out T> : IDataProvider
{
    T Data { get; }
}
