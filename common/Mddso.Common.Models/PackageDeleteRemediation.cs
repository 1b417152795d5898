namespace Mddso.Common.Models;

/// <summary>
/// Deletes offending packages from their repository.
/// </summary>
public sealed class PackageDeleteRemediation : Remediation
{
}
