/*
 * Built-in converters for CharSpan, string, float, int and bool, plus a nullable wrapper that
 * delegates to a value converter. Commands use the parse-from-text path. Apart from the nullable
 * wrapper, which returns its inner result, every int and float overload here succeeds. Numbers
 * become text with the invariant culture, so the decimal separator is always a dot.
 */
using System.Globalization;

/// <summary>
/// Passes text through unchanged; AsInt and AsFloat return 0 for any value.
/// </summary>
public class ConConverterCharSpan : ConConverter<CharSpan>
{
	public static readonly ConConverterCharSpan Instance = new ConConverterCharSpan();

	public override float AsFloat(CharSpan value)
	{
		return 0.0f;
	}
	public override int AsInt(CharSpan value)
	{
		return 0;
	}
	public override string AsString(CharSpan value)
	{
		return value.ToString();
	}

	public override bool TryConvert(CharSpan arg, out CharSpan result, out string error)
	{
		error = null;
		result = arg;
		return true;
	}

	public override bool TryConvert(int value, out CharSpan result, out string error)
	{
		error = null;
		result = new CharSpan(value.ToString(CultureInfo.InvariantCulture).ToCharArray());
		return true;
	}

	public override bool TryConvert(float value, out CharSpan result, out string error)
	{
		error = null;
		// Example: 0.5f becomes "0.5" even under a culture that writes "0,5".
		result = new CharSpan(value.ToString(CultureInfo.InvariantCulture).ToCharArray());
		return true;
	}
}

public class ConConverterString : ConConverter<string>
{
	public static readonly ConConverterString Instance = new ConConverterString();

	public override float AsFloat(string value)
	{
		return 0f;
	}
	public override int AsInt(string value)
	{
		return 0;
	}
	public override string AsString(string value)
	{
		return value.ToString();
	}

	public override bool TryConvert(CharSpan arg, out string result, out string error)
	{
		error = null;
		result = arg.ToString();
		return true;
	}

	public override bool TryConvert(int value, out string result, out string error)
	{
		error = null;
		result = value.ToString(CultureInfo.InvariantCulture);
		return true;
	}

	public override bool TryConvert(float value, out string result, out string error)
	{
		error = null;
		result = value.ToString(CultureInfo.InvariantCulture);
		return true;
	}
}

public class ConConverterFloat : ConConverter<float>
{
	public static readonly ConConverterFloat Instance = new ConConverterFloat();

	public override float AsFloat(float value)
	{
		return value;
	}

	public override int AsInt(float value)
	{
		// The cast truncates toward zero: 2.9f gives 2 and -2.9f gives -2.
		return (int) value;
	}

	public override string AsString(float value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public override bool TryConvert(CharSpan arg, out float result, out string error)
	{
		error = null;
		// The error stays null on failure, so Convert reports "Expected Single".
		return arg.TryParseFloat(out result);
	}

	public override bool TryConvert(int value, out float result, out string error)
	{
		error = null;
		result = value;
		return true;
	}

	public override bool TryConvert(float value, out float result, out string error)
	{
		error = null;
		result = value;
		return true;
	}
}

public class ConConverterInt : ConConverter<int>
{
	public static readonly ConConverterInt Instance = new ConConverterInt();

	public override float AsFloat(int value)
	{
		return value;
	}

	public override int AsInt(int value)
	{
		return value;
	}

	public override string AsString(int value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}

	public override bool TryConvert(CharSpan arg, out int result, out string error)
	{
		error = null;
		// The error stays null on failure, so Convert reports "Expected Int32".
		return arg.TryParseInt32(out result);
	}

	public override bool TryConvert(int value, out int result, out string error)
	{
		error = null;
		result = value;
		return true;
	}

	public override bool TryConvert(float value, out int result, out string error)
	{
		error = null;
		// Truncates toward zero, as AsInt does in the float converter: 3.7f gives 3.
		result = (int)value;
		return true;
	}
}

public class ConConverterBool : ConConverter<bool>
{
	public static readonly ConConverterBool Instance = new ConConverterBool();

	public override float AsFloat(bool value)
	{
		return value ? 1.0f : 0.0f;
	}
	public override int AsInt(bool value)
	{
		return value ? 1 : 0;
	}
	public override string AsString(bool value)
	{
		// "1" and "0" are the only strings TryConvert accepts, so AsString output converts back to
		// the same value.
		return value ? "1" : "0";
	}

	public override bool TryConvert(CharSpan arg, out bool result, out string error)
	{
		// Only the exact text "0" or "1" is accepted; "true" or "yes" fail with the message below.
		if ( arg == "0")
		{
			result = false;
			error = null;
			return true;
		}
		if (arg == "1")
		{
			result = true;
			error = null;
			return true;
		}
		result = false;
		error = $"Invalid bool value, expected 0 or 1";
		return false;
	}

	public override bool TryConvert(int value, out bool result, out string error)
	{
		error = null;
		result = value != 0;
		return true;
	}

	public override bool TryConvert(float value, out bool result, out string error)
	{
		error = null;
		// Any non-zero value gives true, including 0.1f.
		result = value != 0f;
		return true;
	}
}

public class ConConverterNullable<T> : ConConverter<T?> where T : struct
{
	public readonly ConConverter<T> ValueConverter;

	/// <summary>
	/// Reads the registered converter for T at construction time. If none was registered,
	/// ValueConverter is null.
	/// </summary>
	public ConConverterNullable()
	{
		ValueConverter = CommandFactory.GetDefaultConverter<T>();
	}

	public ConConverterNullable(ConConverter<T> valueConverter)
	{
		ValueConverter = valueConverter;
	}

	public override float AsFloat(T? value)
	{
		return value.HasValue ? ValueConverter.AsFloat(value.Value) : 0f;
	}

	public override int AsInt(T? value)
	{
		return value.HasValue ? ValueConverter.AsInt(value.Value) : 0;
	}

	public override string AsString(T? value)
	{
		// A null value prints as an empty string, which TryConvert maps back to null.
		return value.HasValue ? ValueConverter.AsString(value.Value) : "";
	}

	public override bool TryConvert(CharSpan arg, out T? result, out string error)
	{
		// same value when CharSpan not set (length is zero)
		// same values set as 'null'
		if ( arg == string.Empty || arg == "null" )
		{
			result = null;
			error = null;
			return true;
		}

		// All other text goes to the value converter: "5" for int? gives 5, and "abc" fails with
		// the inner error.
		if( ValueConverter.TryConvert(arg, out var value, out error) )
		{
			result = value;
			return true;
		}

		result = default(T?);
		return false;
	}

	public override bool TryConvert(int value, out T? result, out string error)
	{
		if( ValueConverter.TryConvert(value, out var r, out error) )
		{
			result = r;
			return true;
		}
		result = default(T?);
		return false;
	}

	public override bool TryConvert(float value, out T? result, out string error)
	{
		if (ValueConverter.TryConvert(value, out var r, out error))
		{
			result = r;
			return true;
		}
		result = default(T?);
		return false;
	}
}
