namespace Mddso.Common.Models;

/// <summary>
/// SHA-256 of a file that belongs to a package.
/// </summary>
public class Hash
{
    public string? FileName { get; set; }

    public string? Sha256 { get; set; }
}
