using System.Text.Json;

namespace Mddso.Common.Helpers;

/// <summary>
/// Shared <see cref="JsonSerializerOptions"/> instances, built once and reused.
/// </summary>
public static class JsonSerializerHelper
{
    /// <summary>Default options with case-insensitive property matching.</summary>
    public static JsonSerializerOptions CaseInsensitiveSerializerOptions { get; } = new(JsonSerializerDefaults.General)
    {
        PropertyNameCaseInsensitive = true,
    };
}
