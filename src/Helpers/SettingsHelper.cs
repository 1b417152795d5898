namespace Jalridex.Mddso.Api.Helpers;

internal static class SettingsHelper
{
    private const string ApiKeyMaskPattern = "**********-";
    private const int LastApiKeyCharacters = 12;

    /// <summary>
    /// Keeps only the last 12 characters; a key shorter than 12 gives a negative start, and the
    /// slice throws.
    /// </summary>
    public static string MaskApiKey(string apiKey)
    {
        ReadOnlySpan<char> uuid = apiKey.AsSpan();
        int tailStart = uuid.Length - LastApiKeyCharacters;

        return string.Concat(
            ApiKeyMaskPattern,
            uuid[tailStart..]);
    }
}
