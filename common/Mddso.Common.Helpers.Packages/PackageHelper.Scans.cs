using System.Security.Cryptography;
using System.Text;
using Mddso.Common.Data.Entities;
using Mddso.Common.Models;
using static Mddso.Common.Data.Composites.ScanCompositeBase;

namespace Mddso.Common.Helpers.Packages;

public static partial class PackageHelper
{
    /// <summary>
    /// A package of an SBOM report (a <see cref="SourceCodePackage"/> or a <see cref="ContainerPackage"/>)
    /// with the digest of the container step that added it (null for source-code packages).
    /// </summary>
    public sealed record PackageWithStep(object Package, string? StepSha256);

    /// <summary>
    /// The report's source-code packages, then each step's container packages tagged with the step's
    /// digest. Null lists and null entries are skipped; a null report gives nothing.
    /// </summary>
    public static List<PackageWithStep> ExtractAllPackagesWithSteps(OverviewReport? overviewReport)
    {
        var result = new List<PackageWithStep>();
        if (overviewReport == null)
        {
            return result;
        }

        result.AddRange((overviewReport.Packages ?? [])
            .Where(p => p != null)
            .Select(p => new PackageWithStep(p, null)));

        foreach (var step in overviewReport.Steps ?? [])
        {
            if (step == null)
            {
                continue;
            }

            var stepSha256 = string.IsNullOrWhiteSpace(step.Sha256) ? null : step.Sha256;
            result.AddRange((step.Packages ?? [])
                .Where(p => p != null)
                .Select(p => new PackageWithStep(p, stepSha256)));
        }

        return result;
    }

    /// <summary>
    /// The stored form of a package found by <paramref name="scan"/>: one repository reference (the scan's
    /// connection, repository and reference, with the scan id and start time), the deduplicated
    /// vulnerabilities, licences, dependencies and hashes; a container step's digest is added to the hashes
    /// so packages can be found by step. The id is derived from ecosystem, name and version, so every scan
    /// of the same package version maps to the same stored package (<see cref="Package.MergeWithStored"/>
    /// is set). Returns null when name, version or ecosystem is missing; throws
    /// <see cref="ArgumentException"/> for an object that is not an SBOM package.
    /// </summary>
    public static Package? MapToPackage(object package, ScanComposite scan, string? stepSha256 = null)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(scan);

        var mapped = package switch
        {
            SourceCodePackage source => new Package
            {
                Uid = NullIfBlank(source.Uid),
                Name = source.PackageName,
                Version = source.PackageVersion,
                Ecosystem = source.Ecosystem,
                Group = NullIfBlank(source.Group),
                PackageType = source.PackageType,
                Description = source.Description,
                UpToDate = source.UpToDate,
                UpdateFrequency = source.UpdateFrequency,
                SupplierName = source.SupplierName,
                Url = source.Url,
                ReleaseDate = source.ReleaseDate,
                Licenses = source.Licenses,
                Vulnerabilities = ExtractVulnerabilities(source.Vulnerabilities ?? []),
                Dependencies = source.Dependencies,
                Latest = source.Latest,
                Hashes = []
            },
            ContainerPackage container => new Package
            {
                Uid = NullIfBlank(container.Uid),
                Name = container.PackageName,
                Version = container.PackageVersion,
                Ecosystem = container.Ecosystem,
                Group = NullIfBlank(container.Group),
                PackageType = container.PackageType,
                Description = container.Description,
                UpToDate = container.UpToDate,
                UpdateFrequency = container.UpdateFrequency,
                Structured = container.Structured,
                SupplierName = container.SupplierName,
                Url = container.Url,
                ReleaseDate = container.ReleaseDate,
                Archive = container.Archive,
                Executable = container.Executable,
                Licenses = container.Licenses,
                Vulnerabilities = ExtractVulnerabilities(container.Vulnerabilities ?? []),
                Dependencies = container.Dependencies,
                Latest = container.Latest,
                Hashes = (container.Hashes ?? []).Where(h => h != null && !string.IsNullOrEmpty(h.Sha256)).ToList()
            },
            _ => throw new ArgumentException(
                $"Unsupported package type {package.GetType().Name}; expected an SBOM source-code or container package.",
                nameof(package))
        };

        if (string.IsNullOrWhiteSpace(mapped.Name) || string.IsNullOrWhiteSpace(mapped.Version)
            || string.IsNullOrWhiteSpace(mapped.Ecosystem))
        {
            return null;
        }

        if (!string.IsNullOrWhiteSpace(stepSha256)
            && !mapped.Hashes!.Any(h => string.Equals(h.Sha256, stepSha256, StringComparison.OrdinalIgnoreCase)))
        {
            mapped.Hashes!.Add(new Hash { Sha256 = stepSha256 });
        }

        var now = DateTime.UtcNow;
        mapped.Id = GetPackageId(mapped.Ecosystem, mapped.Name, mapped.Version);
        mapped.CreatedAt = now;
        mapped.LastUpdated = now;
        mapped.Labels = [];
        mapped.Repositories = [CreateRepositoryReference(scan)];
        mapped.MergeWithStored = true;
        return mapped;
    }

    /// <summary>
    /// Stable id of a package version: hex SHA-256 (first 32 characters) of ecosystem, name and version,
    /// compared without regard to case.
    /// </summary>
    public static string GetPackageId(string ecosystem, string name, string version)
    {
        var key = $"{ecosystem.Trim().ToLowerInvariant()}\n{name.Trim().ToLowerInvariant()}\n{version.Trim().ToLowerInvariant()}";
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..32];
    }

    private static RepositoryReference CreateRepositoryReference(ScanComposite scan)
    {
        var ext = scan.ScanExtProps;
        return new RepositoryReference
        {
            Connection = ext?.Connection,
            Repository = ext?.RepositoryName ?? ext?.ScanTargetPath ?? scan.Name,
            Reference = ext?.RepositoryReference,
            StorageId = scan.StorageId,
            RepositoryId = ext?.RepositoryId,
            ScanIds = [scan.Id],
            Scanned = scan.StartTime == default ? DateTime.UtcNow : scan.StartTime
        };
    }

    private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;
}
