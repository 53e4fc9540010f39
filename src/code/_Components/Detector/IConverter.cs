/// <summary>Converts a value into another type (usable in jobs when implemented by an unmanaged struct).</summary>
public interface IConverter<in TInput, out TOutput>
{
    TOutput Convert(TInput input);
}
