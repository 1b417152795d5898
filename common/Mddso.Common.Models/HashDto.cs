namespace Mddso.Common.Models;

/// <summary>
/// SHA-256 of a file of a package, as the API returns it.
/// </summary>
public class HashDto
{
    public string? FileName { get; init; }

    public string? Sha256 { get; init; }

    public static HashDto FromModel(Hash hash) => new()
    {
        FileName = hash.FileName,
        Sha256 = hash.Sha256
    };
}
