namespace Mddso.Common.Models;

/// <summary>
/// The licences of a package or file, split by the workflow's licence policy.
/// </summary>
public class Licenses
{
    public List<LicenseInfo>? Allowed { get; set; }

    public List<LicenseInfo>? Blocked { get; set; }
}
