namespace Mddso.Common.Models;

/// <summary>
/// The licences of a package or file, split by the workflow's licence policy.
/// </summary>
public class Licenses
{
    public IEnumerable<LicenseInfo>? Allowed { get; set; }

    public IEnumerable<LicenseInfo>? Blocked { get; set; }
}
