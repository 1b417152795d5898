/*
 * Licensing error messages, upload size limits and the accepted YAML extension.
 */
namespace Jalridex.Mddso.Api.Constants;

public static class LicensingConstants
{
    public const string InvalidMaxDevelopersErrorMessage = "License activation failed: Invalid MaxDevelopers value.";
    public const string LicenseActivationFailedErrorMessage = "Failed to activate the product.";
    public const string LicenseValidationFailedErrorMessage = "Unable to validate licensing information.";
    public const string OnlineActivationFailedErrorMessage = "Failed to activate the product online.";
    public const string OfflineActivationFailedErrorMessage = "Failed to activate the product offline.";
    public const long OfflineLicenseFileSizeLimit = 7014;
    /// <summary>
    /// 1024 × 1024, which is 1,048,576.
    /// </summary>
    public const long FormFileSizeLimit = 1024 * 1024;
    /// <summary>
    /// Stored without a leading dot, so a comparison against a file extension that includes the dot
    /// will not match as is.
    /// </summary>
    public const string FormFileYamlExtension = "yml";
}
