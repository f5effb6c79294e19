/*
 * Stores nint values as JSON strings of uppercase hex digits; Read rejects non-string, empty or
 * blank tokens with JsonException, then parses what Write emits.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CYNOTIA.Cmn.Converters;

/// <summary>
/// JSON converter for <see cref="nint"/>.
/// </summary>
public class IntPtrJsonConverter : JsonConverter<nint>
{
	public override nint Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		if (reader.TokenType != JsonTokenType.String)
		{
			throw new JsonException("Invalid token.");
		}

		var data = reader.GetString();
		if (string.IsNullOrWhiteSpace(data))
		{
			throw new JsonException("Could not parse string.");
		}

		// Digits are read as hex with no prefix, so "1A3F" gives 6719.
		return IntPtr.Parse(data, NumberStyles.HexNumber);
	}

	public override void Write(Utf8JsonWriter writer, nint value, JsonSerializerOptions options)
	{
		writer.WriteStringValue($"{value:X}");
	}
}
