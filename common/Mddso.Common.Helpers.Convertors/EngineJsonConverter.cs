using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mddso.Common.Helpers.Convertors;

/// <summary>
/// Reads and writes one member of a scanning-engine result as the engine's REST API spells it, whatever
/// options the caller serializes with: snake_case member names (matched case-insensitively), enums as
/// numbers or names (unknown names read as the enum's default), numbers also accepted as strings. Put it on a property
/// (<c>[JsonConverter(typeof(EngineJsonConverter&lt;T&gt;))]</c>); the whole subtree below it follows these rules.
/// </summary>
public sealed class EngineJsonConverter<T> : JsonConverter<T>
{
    /// <summary>
    /// The options the engine's JSON is read and written with.
    /// </summary>
    public static JsonSerializerOptions EngineOptions { get; } = CreateOptions();

    public override bool HandleNull => false;

    public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        JsonSerializer.Deserialize<T>(ref reader, EngineOptions);

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value, EngineOptions);

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };
        options.Converters.Add(new LenientEnumConverterFactory());
        options.MakeReadOnly(populateMissingResolver: true);
        return options;
    }
}
