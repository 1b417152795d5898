namespace Jalridex.Mddso.Api.Helpers;

internal static class SettingsHelper
{
    private const string ApiKeyMaskPattern = "**********-";
    private const int LastApiKeyCharacters = 12;

    /// <summary>
    /// Keeps only the last 12 characters; a key of 12 characters or fewer keeps none.
    /// </summary>
    public static string MaskApiKey(string apiKey)
    {
        ReadOnlySpan<char> uuid = apiKey.AsSpan();
        int tailStart = uuid.Length > LastApiKeyCharacters ? uuid.Length - LastApiKeyCharacters : uuid.Length;

        return string.Concat(
            ApiKeyMaskPattern,
            uuid[tailStart..]);
    }
}
