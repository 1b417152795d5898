using Mddso.Common.Data.Entities;

namespace Mddso.Common.Models.Packages;

/// <summary>
/// Where a package was seen, as the API returns it: connection, repository, reference, the scans that
/// found it there and when it was last scanned.
/// </summary>
public class RepositoryReferenceDto
{
    public string? Connection { get; set; }

    public string? Repository { get; set; }

    public string? Reference { get; set; }

    public List<string> ScanIds { get; set; } = [];

    public DateTime? Scanned { get; set; }

    public static RepositoryReferenceDto FromModel(RepositoryReference reference) => new()
    {
        Connection = reference.Connection,
        Repository = reference.Repository,
        Reference = reference.Reference,
        ScanIds = [.. reference.ScanIds ?? []],
        Scanned = reference.Scanned
    };
}
