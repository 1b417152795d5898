/*
 * Fixed message strings for license retrieval, validation and deployment-id lookup; as const
 * fields, their values are compiled into every caller that uses them.
 */
namespace Jalridex.Mddso.Api.Licensing.Constants;

public static class LicenseErrorMessages
{
    public const string RequiredLicenseKeyNotGiven = "Required license key is not given";
    public const string LicenseRetrievalError = "Error retrieving or validating license";
    public const string LicenseSuccessfullyRetrieved = "License successfully retrieved and validated";
    public const string CurrentDeploymentIdRetrivalError = "Error retrieving current deployment Id";
}
