namespace Mddso.Common.Models;

/// <summary>
/// Deletes the package version from its registry. Has no settings.
/// </summary>
public sealed class PackageDeleteRemediation : Remediation
{
}
