// Stand-in for the maker's core infrastructure library (jalridex.mdss.core.infrastructure).
// The gateway copies a SyslogFacility into a DTO property that it later passes as SyslogFacilityDto, so this is
// a value type (the RFC 5424 facility code) with an implicit conversion to the DTO enum rather than a plain enum.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Syslog facility as the logging service keeps it.
/// </summary>
[Serializable]
[JsonConverter(typeof(SyslogFacilityJsonConverter))]
public readonly struct SyslogFacility : IEquatable<SyslogFacility>
{
    public SyslogFacility(int code)
    {
        if (code is < 0 or > 23)
        {
            throw new ArgumentOutOfRangeException(nameof(code), code, "A syslog facility code is 0 to 23.");
        }

        Code = code;
    }

    /// <summary>
    /// The RFC 5424 facility code (0-23).
    /// </summary>
    public int Code { get; }

    public static SyslogFacility Kernel => new(0);
    public static SyslogFacility User => new(1);
    public static SyslogFacility Mail => new(2);
    public static SyslogFacility Daemons => new(3);
    public static SyslogFacility Auth => new(4);
    public static SyslogFacility SyslogLibraryInternal => new(5);
    public static SyslogFacility LinePrinter => new(6);
    public static SyslogFacility News => new(7);
    public static SyslogFacility Uucp => new(8);
    public static SyslogFacility Clock => new(9);
    public static SyslogFacility Security2 => new(10);
    public static SyslogFacility FtpDaemon => new(11);
    public static SyslogFacility Ntp => new(12);
    public static SyslogFacility LogAudit => new(13);
    public static SyslogFacility LogAlert => new(14);
    public static SyslogFacility ClockDaemon => new(15);
    public static SyslogFacility Local0 => new(16);
    public static SyslogFacility Local1 => new(17);
    public static SyslogFacility Local2 => new(18);
    public static SyslogFacility Local3 => new(19);
    public static SyslogFacility Local4 => new(20);
    public static SyslogFacility Local5 => new(21);
    public static SyslogFacility Local6 => new(22);
    public static SyslogFacility Local7 => new(23);

    public static implicit operator SyslogFacilityDto(SyslogFacility facility) => (SyslogFacilityDto)facility.Code;

    public bool Equals(SyslogFacility other) => other.Code == Code;

    public override bool Equals(object? obj) => obj is SyslogFacility other && Equals(other);

    public override int GetHashCode() => Code;

    public static bool operator ==(SyslogFacility left, SyslogFacility right) => left.Equals(right);

    public static bool operator !=(SyslogFacility left, SyslogFacility right) => !left.Equals(right);

    public override string ToString() => ((SyslogFacilityDto)Code).ToString();
}

/// <summary>
/// Writes a SyslogFacility as its code; reads a code or a name.
/// </summary>
public sealed class SyslogFacilityJsonConverter : JsonConverter<SyslogFacility>
{
    public override SyslogFacility Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
        {
            return new SyslogFacility(reader.GetInt32());
        }

        if (reader.TokenType == JsonTokenType.String &&
            Enum.TryParse<SyslogFacilityDto>(reader.GetString(), ignoreCase: true, out var parsed))
        {
            return new SyslogFacility((int)parsed);
        }

        throw new JsonException("A syslog facility must be a code or a known name.");
    }

    public override void Write(Utf8JsonWriter writer, SyslogFacility value, JsonSerializerOptions options) =>
        writer.WriteNumberValue(value.Code);
}
