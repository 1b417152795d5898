using System.Text.Json;
using Mddso.Common.Helpers;

namespace Mddso.Common.Events.Discovery;

/// <summary>
/// Reads <see cref="StorageServiceFunctionality"/> from its stored JSON text.
/// </summary>
public static class StorageServiceFunctionalityFactory
{
    /// <summary>
    /// Property names match case-insensitively. Empty text, the JSON literal null and a missing
    /// credentials section give the default settings; malformed JSON throws JsonException.
    /// </summary>
    public static StorageServiceFunctionality FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new StorageServiceFunctionality();
        }

        var functionality = JsonSerializer.Deserialize<StorageServiceFunctionality>(json, JsonSerializerHelper.CaseInsensitiveSerializerOptions)
            ?? new StorageServiceFunctionality();
        functionality.CredentialsInformation ??= new StorageCredentialsInformation();
        return functionality;
    }
}
