// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// The gateway both tests a value with a type pattern (`is ExternalLoggerType.SyslogUdp`) and assigns an
// ExternalLoggerTypeDto to it, so this is a closed class hierarchy (one nested class per kind) with an
// implicit conversion from the DTO enum rather than a plain enum. On the wire it is the DTO enum's number.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Kind of external log sink, as the logging service keeps it.
/// </summary>
[Serializable]
[JsonConverter(typeof(ExternalLoggerTypeJsonConverter))]
public abstract class ExternalLoggerType : IEquatable<ExternalLoggerType>
{
    private ExternalLoggerType(ExternalLoggerTypeDto value) => Value = value;

    /// <summary>
    /// The kind as the DTO enum (also its number on the wire).
    /// </summary>
    public ExternalLoggerTypeDto Value { get; }

    /// <summary>
    /// Syslog over UDP.
    /// </summary>
    public sealed class SyslogUdp : ExternalLoggerType
    {
        public static readonly SyslogUdp Instance = new();

        private SyslogUdp() : base(ExternalLoggerTypeDto.SyslogUdp)
        {
        }
    }

    /// <summary>
    /// A Kafka topic.
    /// </summary>
    public sealed class Kafka : ExternalLoggerType
    {
        public static readonly Kafka Instance = new();

        private Kafka() : base(ExternalLoggerTypeDto.Kafka)
        {
        }
    }

    public static ExternalLoggerType From(ExternalLoggerTypeDto value) => value switch
    {
        ExternalLoggerTypeDto.SyslogUdp => SyslogUdp.Instance,
        ExternalLoggerTypeDto.Kafka => Kafka.Instance,
        _ => throw new ArgumentOutOfRangeException(nameof(value), value, "Unknown external logger type.")
    };

    public static implicit operator ExternalLoggerType(ExternalLoggerTypeDto value) => From(value);

    public bool Equals(ExternalLoggerType? other) => other is not null && other.Value == Value;

    public override bool Equals(object? obj) => obj is ExternalLoggerType other && Equals(other);

    public override int GetHashCode() => (int)Value;

    public override string ToString() => Value.ToString();
}

/// <summary>
/// Writes an ExternalLoggerType as the number of its DTO enum; reads a number or a name.
/// </summary>
public sealed class ExternalLoggerTypeJsonConverter : JsonConverter<ExternalLoggerType>
{
    public override ExternalLoggerType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return ExternalLoggerType.From((ExternalLoggerTypeDto)reader.GetInt32());
        }

        if (reader.TokenType == JsonTokenType.String &&
            Enum.TryParse<ExternalLoggerTypeDto>(reader.GetString(), ignoreCase: true, out var parsed))
        {
            return ExternalLoggerType.From(parsed);
        }

        throw new JsonException("An external logger type must be a number or a known name.");
    }

    public override void Write(Utf8JsonWriter writer, ExternalLoggerType value, JsonSerializerOptions options) =>
        writer.WriteNumberValue((int)value.Value);
}
