/*
 * Reads enums leniently from numbers, numeric strings or names, and any unknown or unreadable
 * value becomes the enum's default value. The factory builds one generic converter per enum type,
 * each with its own name table. Writing turns defined values into snake_case names and anything
 * else into a number.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Helpers.Convertors;

/// <summary>
/// Enums as the scanning engine writes them: a number, or a name in any case with or without
/// underscores/dashes ("HIGH", "high", "very_high"). A name or number the enum does not define reads as
/// the enum's default value instead of failing the whole document. Written as the snake_case name.
/// </summary>
public sealed class LenientEnumConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Only enum types are handled.
    /// </summary>
    public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(LenientEnumConverter<>).MakeGenericType(typeToConvert))!;

    private sealed class LenientEnumConverter<TEnum> : JsonConverter<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        /// Names are stored normalized; if two names normalize to the same key, the first value is
        /// kept.
        /// </summary>
        private static readonly Dictionary<string, TEnum> ByName = Enum.GetValues<TEnum>()
            .GroupBy(v => Normalize(v.ToString()))
            .ToDictionary(g => g.Key, g => g.First());

        public override TEnum Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                // Numbers that don't fit in a long, such as 1.5, fall through to the default
                // branch.
                case JsonTokenType.Number when reader.TryGetInt64(out var number):
                    var value = (TEnum)Enum.ToObject(typeof(TEnum), number);
                    return Enum.IsDefined(value) ? value : default;
                case JsonTokenType.String:
                    var text = reader.GetString();
                    if (string.IsNullOrWhiteSpace(text))
                    {
                        return default;
                    }

                    // A numeric string such as "3" is read like the number 3.
                    if (long.TryParse(text, out var numeric))
                    {
                        var parsed = (TEnum)Enum.ToObject(typeof(TEnum), numeric);
                        return Enum.IsDefined(parsed) ? parsed : default;
                    }

                    // "very_high", "Very-High" and "VERYHIGH" all become "veryhigh", so any of
                    // them matches a member named VeryHigh.
                    return ByName.TryGetValue(Normalize(text), out var named) ? named : default;
                default:
                    // Skipping consumes an object or array token so the reader stays in step with
                    // the document.
                    reader.Skip();
                    return default;
            }
        }

        public override void Write(Utf8JsonWriter writer, TEnum value, JsonSerializerOptions options)
        {
            if (Enum.IsDefined(value))
            {
                writer.WriteStringValue(JsonNamingPolicy.SnakeCaseLower.ConvertName(value.ToString()));
            }
            else
            {
                // Undefined values, such as 42 or flag combinations, are written as their number,
                // so no value is lost.
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
        }

        private static string Normalize(string name) =>
            new(name.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }
}
