using System.Text.RegularExpressions;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.license.client;
using Jalridex.Mddso.Api.Licensing.Interfaces;

namespace Jalridex.Mddso.Api.Licensing.Helpers;

/// <summary>
/// License activation validator.
/// </summary>
public sealed partial class LicenseActivationValidator(ILogger<LicenseActivationValidator> logger, ILicenseClient licenseClient) : ILicenseActivationValidator
{
    /// <summary>
    /// Validates that the license content after activation contains required licensing fields.
    /// </summary>
    /// <param name="userInfo">User information containing the username for deactivation if validation fails.</param>
    /// <param name="cancellationToken">Cancellation token for the async operation.</param>
    /// <returns>True if the license is valid, false otherwise.</returns>
    public async Task<bool> ValidateLicenseAfterActivation(UserInfo userInfo, CancellationToken cancellationToken)
    {
        // Any failure from here on, including an exception from the license call, withdraws the
        // activation, so the method only returns true with a license that states a seat count.
        try
        {
            var licenseInfoResponse = await licenseClient.GetLicense(new GetLicenseRequest(), cancellationToken);

            // Check if license content is available
            if (licenseInfoResponse == null || string.IsNullOrEmpty(licenseInfoResponse.LicenseContent))
            {
                logger.LogError("Unable to retrieve license content for validation after activation");
                // Activation has already succeeded by this point, so a license without readable
                // content is rolled back rather than left active.
                await SafeDeactivateLicense(userInfo, cancellationToken);
                return false;
            }

            // Only the presence of a line starting with "max_developers: " and digits is required;
            // a value of 0 still passes this check.
            if (!HasMaxDevelopersField(licenseInfoResponse.LicenseContent))
            {
                logger.LogError("License activation validation failed: 'max_developers' field is missing from license content");
                await SafeDeactivateLicense(userInfo, cancellationToken);
                return false;
            }

            // Extract the actual max_developers value
            var maxDevelopers = ExtractMaxDevelopers(licenseInfoResponse.LicenseContent);
            // ExtractMaxDevelopers returns 0 when the digits overflow int, so a very large value
            // logs as 0 here but validation still succeeds.
            logger.LogInformation("License validation successful: MaxDevelopers = {MaxDevelopers}", maxDevelopers);

            return true;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Error during license validation after activation");
            await SafeDeactivateLicense(userInfo, cancellationToken);
            return false;
        }
    }

    /// <summary>
    /// Checks if the license content has the max_developers field.
    /// </summary>
    /// <param name="licenseContent">License content to check.</param>
    /// <returns>True if the license content has the max_developers field, otherwise false.</returns>
    public bool HasMaxDevelopersField(string licenseContent)
    {
        // The regex is multiline, so the field may be on any line, but it must start the line,
        // with exactly one space after the colon. "  max_developers: 5" or "max_developers:5" does
        // not match.
        return MaxDevelopersRegex().IsMatch(licenseContent);
    }

    /// <summary>
    /// Extracts the max_developers value from the license content.
    /// </summary>
    /// <param name="licenseContent">License content to extract the max_developers value from.</param>
    /// <returns>The extracted max_developers value.</returns>
    public int ExtractMaxDevelopers(string licenseContent)
    {
        // Returns 0 both when the field is absent and when the digits do not fit in an int, for
        // example "max_developers: 99999999999". Callers cannot tell either case apart from a real
        // 0.
        var match = MaxDevelopersRegex().Match(licenseContent);
        if (!match.Success)
        {
            logger.LogError("'max_developers' field is not present in the license content");
            return 0;
        }

        if (!int.TryParse(match.Groups["developersNumber"].Value, out var developersNumber))
        {
            logger.LogError("Unable to extract 'max_developers' from license content");
            return 0;
        }

        return developersNumber;
    }

    /// <summary>
    /// Regular expression to match and capture whether the license content has a specified max_developers value in it.
    /// </summary>
    /// <returns>The Regex instance to match the max_developers value.</returns>
    [GeneratedRegex(@"^max_developers: (?<developersNumber>\d+)", RegexOptions.Multiline)]
    private static partial Regex MaxDevelopersRegex();

    /// <summary>
    /// Safely deactivates the license without throwing exceptions.
    /// </summary>
    /// <param name="userInfo">User information containing the username.</param>
    /// <param name="cancellationToken">Cancellation token for the async operation.</param>
    private async Task SafeDeactivateLicense(UserInfo userInfo, CancellationToken cancellationToken)
    {
        // Exceptions are swallowed so that a failed rollback never replaces the validation failure
        // the caller is already reporting.
        try
        {
            await licenseClient.Deactivate(new DeactivationRequest { UserInfo = userInfo }, cancellationToken);
            logger.LogInformation("License successfully deactivated during validation failure");
        }
        catch (RpcException exception)
        {
            logger.LogError(exception, "Failed to deactivate license during validation failure: RPC error occurred");
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Failed to deactivate license during validation failure: Unexpected error occurred");
        }
    }
}
