/*
 * Builds one CSV row for each pairing of a package with one of its CVEs, copying the CVE fields
 * and the package's identity so each row stands alone.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Models.Export.Csv;

public class CsvCve {
    public required string CveId { get; init; }

    public required string Severity { get; init; }
    
    public required string PackageName { get; init; }

    public required string PackageVersion { get; init; }
    
    public required string Ecosystem { get; init; }

    public string? FixedVersion { get; init; }

    public string? Source { get; init; }

    public string? Cwes { get; init; }

    public string? Repository { get; init; }

    public string? Reference { get; init; }

    /// <summary>
    /// repo is optional: when it is null, Repository and Reference stay null. Cwes are joined with
    /// ", " and stay null, not empty, when the CVE has none. PackageVersion falls back to
    /// string.Empty.
    /// </summary>
    public static CsvCve FromPackageCve(Package package, Cve cve, RepositoryReference? repo) {
        return new CsvCve {
            CveId = cve.Id,
            Severity = cve.Severity.ToString(),
            PackageName = package.Name,
            PackageVersion = package.Version ?? string.Empty,
            Ecosystem = package.Ecosystem,
            FixedVersion = cve.FixedVersion,
            Source = cve.Source,
            Cwes = cve.Cwes != null ? string.Join(", ", cve.Cwes) : null,
            Repository = repo?.Repository,
            Reference = repo?.Reference
        };
    }
}
