/*
 * Flattens a Package into one CSV row of strings, turning nullable fields into empty text and
 * booleans into Yes/No. FromPackage reuses CsvPackage's helpers for vulnerabilities, licenses and
 * hashes, so those columns are formatted the same way as in the CsvPackage export. It adds its own
 * formatting for repositories and custom labels, and resolves label keys through a name map that
 * the caller passes in.
 */
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;

namespace Jalridex.Mddso.Api.Models.Export.Csv;

public class CsvAllPackage {
    public required string PackageName { get; init; }

    public required string Version { get; init; }
    
    public required string Ecosystem { get; init; }
    
    public required string Group { get; init; }
    
    public string? PackageType { get; init; }
    
    public required string Supplier { get; init; }
    
    public required string LatestVersion { get; init; }
    public required string LatestReleaseDate { get; init; }
    public required string UpToDate { get; init; }
    public required string UpdateFrequency { get; init; }

    public required string PackageUrl { get; init; }

    public string? Uid { get; init; }

    public required string Archive { get; init; }

    public required string Executable { get; init; }

    public required string Structured { get; init; }

    public required string Vulnerabilities { get; init; }

    public required string AllowedLicenses { get; init; }

    public required string BlockedLicenses { get; init; }

    public required string Hashes { get; init; }

    public required string Repositories { get; init; }

    public required string CustomLabels { get; init; }

    /// <summary>
    /// labelNamesById maps label keys to display names and is read only by FormatLabels. Uid and
    /// PackageType stay null when the package has none, while most other optional columns fall back
    /// to string.Empty.
    /// </summary>
    public static CsvAllPackage FromPackage(Package package, IReadOnlyDictionary<string, string> labelNamesById) {
        return new CsvAllPackage {
            PackageName = package.Name,
            Version = package.Version,
            Ecosystem = package.Ecosystem,
            Group = package.Group ?? string.Empty,
            PackageType = package.PackageType,
            Supplier = package.SupplierName ?? string.Empty,
            LatestVersion = package.Latest?.Version ?? string.Empty,
            LatestReleaseDate = package.Latest?.ReleaseDate ?? string.Empty,
            UpToDate = FormatBool(package.UpToDate),
            UpdateFrequency = package.UpdateFrequency ?? string.Empty,
            PackageUrl = package.Url ?? string.Empty,
            Uid = package.Uid,
            Archive = FormatBool(package.Archive),
            Executable = FormatBool(package.Executable),
            Structured = FormatBool(package.Structured),
            Vulnerabilities = CsvPackage.JoinVulnerabilities(package.Vulnerabilities),
            AllowedLicenses = CsvPackage.FormatLicenses(package.Licenses?.Allowed),
            BlockedLicenses = CsvPackage.FormatLicenses(package.Licenses?.Blocked),
            Hashes = CsvPackage.JoinHashes(package.Hashes),
            Repositories = FormatRepositories(package.Repositories),
            CustomLabels = FormatLabels(package.Labels, labelNamesById)
        };
    }

    /// <summary>
    /// Writes each label as "name: value", separated by "; ". A key missing from labelNamesById is
    /// shown as the raw key, so with the map {k1: Team}, labels k1=core and k2=x give "Team: core;
    /// k2: x". Null or empty input gives string.Empty.
    /// </summary>
    public static string FormatLabels(IEnumerable<PackageLabel>? labels, IReadOnlyDictionary<string, string> labelNamesById) {
        if (labels is null || !labels.Any()) return string.Empty;

        return string.Join("; ", labels.Select(l => {
            var name = labelNamesById.TryGetValue(l.Key, out var n) ? n : l.Key;
            return $"{name}: {l.Value}";
        }));
    }

    /// <summary>
    /// Three-state output: null becomes an empty cell, so an unknown flag stays distinct from "No".
    /// </summary>
    private static string FormatBool(bool? value) => value.HasValue ? (value.Value ? "Yes" : "No") : string.Empty;
    
    /// <summary>
    /// Each reference becomes "Connection/Repository@Reference", and the references are joined by
    /// "; ". For example, gh, app and main give "gh/app@main". Null or empty input gives
    /// string.Empty.
    /// </summary>
    public static string FormatRepositories(IEnumerable<RepositoryReference>? repositories) {
        if (repositories is null || !repositories.Any())
            return string.Empty;

        return string.Join("; ", repositories.Select(r =>
            $"{r.Connection}/{r.Repository}@{r.Reference}"));
    }
}
