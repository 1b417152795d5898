/*
 * Lets System.Text.Json read and write a nullable ReferenceSelectionMode. Reading accepts a JSON
 * null, a number cast directly to the enum, or a member name matched without regard to case, and
 * blank strings count as null. Any other token, or a name with no match, raises JsonException.
 * Writing emits null or the enum's ToString text, so a value read from a number is written back
 * out as a string.
 */
using Mddso.Common.Models;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Dtos.Jobs
{
    public sealed class NullableReferenceSelectionModeConverter : JsonConverter<ReferenceSelectionMode?>
    {
        public override ReferenceSelectionMode? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Null)
            {
                return null;
            }

            if (reader.TokenType == JsonTokenType.Number)
            {
                // GetInt32 throws when the number is fractional or outside Int32 range, for
                // example 1.5.
                var numericValue = reader.GetInt32();
                // The cast accepts any integer, so a number with no matching member still produces
                // a value; that value is later written as its digits, for example "99".
                return (ReferenceSelectionMode)numericValue;
            }

            if (reader.TokenType != JsonTokenType.String)
            {
                throw new JsonException($"Unexpected token {reader.TokenType} for {nameof(ReferenceSelectionMode)}.");
            }

            var value = reader.GetString();
            // An empty or whitespace-only string such as " " reads as null, the same as a JSON
            // null token.
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            // Enum.TryParse also accepts numeric strings, so "1" parses the same way as the number
            // 1.
            if (Enum.TryParse<ReferenceSelectionMode>(value, ignoreCase: true, out var parsedMode))
            {
                return parsedMode;
            }

            throw new JsonException($"Value '{value}' is not a valid {nameof(ReferenceSelectionMode)}.");
        }

        public override void Write(Utf8JsonWriter writer, ReferenceSelectionMode? value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStringValue(value.Value.ToString());
        }
    }
}
