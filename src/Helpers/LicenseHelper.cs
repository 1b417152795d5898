/*
 * Hides all but the last six characters of a license activation key in a license result.
 */
using Jalridex.Mddso.Api.Models.Licensing;

namespace Jalridex.Mddso.Api.Helpers;

public class LicenseHelper : ILicenseHelper
{
    private const int CharactersToShow = 6;
    public GetLicenseResultDto MaskLicense(GetLicenseResultDto result)
    {
        if (result.License == null)
        {
            return result;
        }

        var key = result.License.ActivationKey;

        if (string.IsNullOrEmpty(key))
        {
            return result;
        }

        // For a 10-character key, four asterisks precede the last six characters, so the masked
        // key keeps the original length.
        var masked = new string('*', key.Length - CharactersToShow) + key[^CharactersToShow..];

        // Return the full result with the modified License
        return result with
        {
            License = result.License with
            {
                ActivationKey = masked
            }
        };
    }
}
