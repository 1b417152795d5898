using jalridex.mdcs.license.client;

namespace Jalridex.Mddso.Api.Licensing.Extensions;

/// <summary>
/// License response extensions.
/// </summary>
internal static class LicenseResponseExtensions
{
    /// <summary>
    /// Determines whether the specified license response has neither an activation key nor license content.
    /// </summary>
    /// <param name="response">License response to check.</param>
    /// <returns>True if both the activation key and the license content are empty, otherwise false.</returns>
    public static bool IsEmpty(this LicenseResponse response)
    {
        // Whitespace-only values count as empty, so a response holding just spaces in both fields
        // is treated as having no license.
        return string.IsNullOrWhiteSpace(response.ActivationKey) && string.IsNullOrWhiteSpace(response.LicenseContent);
    }
}
