// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// The gateway copies a SyslogOutputFormat into a DTO property that it later passes as SyslogOutputFormatDto, so
// this is a value type with an implicit conversion to the DTO enum rather than a plain enum.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Syslog message format as the logging service keeps it.
/// </summary>
[Serializable]
[JsonConverter(typeof(SyslogOutputFormatJsonConverter))]
public readonly struct SyslogOutputFormat : IEquatable<SyslogOutputFormat>
{
    private SyslogOutputFormat(SyslogOutputFormatDto value) => Value = value;

    public SyslogOutputFormatDto Value { get; }

    /// <summary>
    /// The BSD syslog format (RFC 3164).
    /// </summary>
    public static SyslogOutputFormat Rfc3164 => new(SyslogOutputFormatDto.Rfc3164);

    public static SyslogOutputFormat From(SyslogOutputFormatDto value) =>
        Enum.IsDefined(value)
            ? new SyslogOutputFormat(value)
            : throw new ArgumentOutOfRangeException(nameof(value), value, "Unknown syslog output format.");

    public static implicit operator SyslogOutputFormatDto(SyslogOutputFormat format) => format.Value;

    public bool Equals(SyslogOutputFormat other) => other.Value == Value;

    public override bool Equals(object? obj) => obj is SyslogOutputFormat other && Equals(other);

    public override int GetHashCode() => (int)Value;

    public static bool operator ==(SyslogOutputFormat left, SyslogOutputFormat right) => left.Equals(right);

    public static bool operator !=(SyslogOutputFormat left, SyslogOutputFormat right) => !left.Equals(right);

    public override string ToString() => Value.ToString();
}

/// <summary>
/// Writes a SyslogOutputFormat as its number; reads a number or a name.
/// </summary>
public sealed class SyslogOutputFormatJsonConverter : JsonConverter<SyslogOutputFormat>
{
    public override SyslogOutputFormat Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return SyslogOutputFormat.From((SyslogOutputFormatDto)reader.GetInt32());
        }

        if (reader.TokenType == JsonTokenType.String &&
            Enum.TryParse<SyslogOutputFormatDto>(reader.GetString(), ignoreCase: true, out var parsed))
        {
            return SyslogOutputFormat.From(parsed);
        }

        throw new JsonException("A syslog output format must be a number or a known name.");
    }

    public override void Write(Utf8JsonWriter writer, SyslogOutputFormat value, JsonSerializerOptions options) =>
        writer.WriteNumberValue((int)value.Value);
}
