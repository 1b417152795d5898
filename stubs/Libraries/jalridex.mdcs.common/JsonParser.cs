// Stand-in for the maker's shared common library (jalridex.mdcs.common): REST, JSON and MediatR response helpers.
using System.Text.Json;

namespace jalridex.mdcs.common;

/// <summary>
/// System.Text.Json (de)serialisation with the services' conventions: PascalCase names, names
/// read case-insensitively. Failures give null instead of throwing.
/// </summary>
public static class JsonParser<T>
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public static string? Serialize(T? value)
    {
        try
        {
            return JsonSerializer.Serialize(value, Options);
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    public static T? Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return default;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
        catch (JsonException)
        {
            return default;
        }
    }
}
