namespace Mddso.Common.Models;

/// <summary>
/// A licence found on a package or file: SPDX id, reference URL, category and usage restrictions.
/// </summary>
public class LicenseInfo
{
    public string? Id { get; set; }

    public string? Url { get; set; }

    public string? Category { get; set; }

    public UsageRestriction? UsageRestriction { get; set; }
}
