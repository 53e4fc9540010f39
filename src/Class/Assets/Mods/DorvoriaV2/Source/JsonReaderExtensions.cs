using Newtonsoft.Json;

public static class JsonReaderExtensions
{
	/// <summary>
	/// Reads the next token that is not a comment; false at the end of the input
	/// </summary>
	public static bool ReadWithoutComments(this JsonReader reader)
	{
		while (reader.Read())
		{
			if (reader.TokenType != JsonToken.Comment)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Throws when the current token is not the expected one
	/// </summary>
	public static void Check(this JsonReader reader, JsonToken expected)
	{
		if (reader.TokenType != expected)
			throw new JsonReaderException($"Unexpected token {reader.TokenType}, expected {expected}, path '{reader.Path}'");
	}
}
