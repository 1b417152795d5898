namespace Mddso.Common.Models;

/// <summary>
/// A licence found on a package or file (minimal version: the fields stored in scan statistics).
/// </summary>
public class LicenseInfo
{
    public string? Id { get; set; }

    public string? Url { get; set; }

    public string? Category { get; set; }
}
