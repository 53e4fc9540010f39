/// <summary>
/// The non-generic base lets converters be held without knowing T. ConConverter&lt;T&gt; reads
/// typed values back as int, float or string and converts from text, int or float. It reports
/// failure through the bool return and an optional error message.
/// </summary>
public abstract class ConConverter {}

public abstract class ConConverter<T> : ConConverter
{
	public abstract int AsInt(T value);
	public abstract float AsFloat(T value);
	public abstract string AsString(T value);

	public abstract bool TryConvert(CharSpan value, out T result, out string error);

	public abstract bool TryConvert(int value, out T result, out string error);

	public abstract bool TryConvert(float value, out T result, out string error);
}
