/*
 * Builds a Bom report of packages, their vulnerabilities and their dependencies, and builds
 * matching report file names. Both report methods load every package that has at least one
 * repository entry. They narrow that set in memory, either by repository ID and reference or by
 * scan ID, and map each remaining package to a component, its vulnerabilities and a dependency
 * entry. All three lists use the same "pkg:ecosystem/name@version" string, so entries can point at
 * each other. Metadata comes from one repository entry of the first matching package; when there
 * is none, a generic block stamped with the current UTC time is used.
 */
using System.Runtime.InteropServices;
using System.Linq.Expressions;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Projections;
using Jalridex.Mddso.Api.Models.Generation.VEX;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Repositories;


namespace Jalridex.Mddso.Api.Helpers.Generation
{
    /// <summary>
    /// The scan repository is read only when naming a report by scan ID; every other method reads
    /// packages alone.
    /// </summary>
    public class VexBuilderHelper(IPackageRepository packagesRepository, IScanRepository scanRepository, ILogger<VexBuilderHelper> logger) : IVexBuilderHelper
    {
        private readonly IPackageRepository _packagesRepository = packagesRepository;
        private readonly IScanRepository _scanRepository = scanRepository;
        private readonly ILogger<VexBuilderHelper> _logger = logger;
        /// <summary>
        /// The 'T' and 'Z' are copied into the text as written. Every value formatted with this
        /// pattern is converted to UTC first, so the trailing Z matches the value.
        /// </summary>
        private const string TimeStampFormat = "yyyy-MM-ddTHH:mm:ssZ";
        private const string ComponentType = "application";
        private const string ReportVersion = "1";
        private const string AffectsStatus = "affected";
        private const string PackageType = "library";


        /// <summary>
        /// A reference that is blank or a placeholder (see ConvertReference) matches every entry
        /// with the repository ID. Any failure is logged with its message only and then rethrown.
        /// </summary>
        public async Task<Bom> CreateCycloneDxReport(string repoId, string reference)
        {
            try
            {
                // All packages with repositories are fetched, and the repository and reference
                // filter runs in memory afterwards.
                var packages = await _packagesRepository.GetFilteredPackages(p => p.Repositories != null && p.Repositories.Count > 0);
                var filteredPackages = FilterPackagesByRepoIdAndReference(packages, repoId, reference);

                // Metadata comes only from the first matching package. The entry chosen is the
                // first one with the repository ID and the requested reference.
                var repositoryReference = GetRepositoryReference(filteredPackages?.FirstOrDefault(), repoId, reference);

                Metadata? metaData = repositoryReference != null ? CreateMetadataObject(repositoryReference) : null;

                // Components, vulnerabilities and dependencies all follow the order of the
                // filtered packages.
                var components = filteredPackages?.Select(CreateComponentObject).ToList() ?? new List<Component>();

                // Each package adds one entry per CVE, so a package without vulnerabilities adds
                // nothing here.
                var vulnerabilities = filteredPackages?.SelectMany(CreateVulnerabilityObjects).ToList() ?? new List<Vulnerability>();

                var dependencies = filteredPackages?.Select(CreateVexDependencyObject).ToList() ?? new List<VexDependency>();

                // Without a repository entry, the metadata component takes repoId as both bom-ref
                // and name, with version "1".
                var bom = new Bom
                {
                    Metadata = metaData ?? new Metadata
                    {
                        Timestamp = DateTime.UtcNow.ToString(TimeStampFormat),
                        Component = new Component
                        {
                            BomRef = repoId,
                            Type = ComponentType,
                            Name = repoId,
                            Version = ReportVersion
                        },
                        Tools = new List<Tool> { new() }
                    },
                    Components = components,
                    Dependencies = dependencies,
                    Vulnerabilities = vulnerabilities
                };

                return bom;
            }
            catch (Exception ex)
            {
                _logger.LogError("Creating CycloneDX report failed with error: {_message}", ex.Message);
                // A bare throw rethrows the same exception with its stack trace intact.
                throw;
            }
        }


        /// <summary>
        /// Same pipeline as CreateCycloneDxReport, but packages are chosen by whether any of their
        /// repository entries lists the scan ID.
        /// </summary>
        public async Task<Bom> CreateCycloneDxReportByScanId(string scanId)
        {
            try
            {
                var packages = await _packagesRepository.GetFilteredPackages(p => p.Repositories != null && p.Repositories.Count > 0);
                var filteredPackages = FilterPackagesByScanId(packages, scanId!);

                // Only the first filtered package is searched for the metadata entry.
                var repositoryReference = GetFirstRepositoryReferenceForScan(filteredPackages, scanId!);

                Metadata? metaData = repositoryReference != null ? CreateMetadataObject(repositoryReference) : null;

                var components = filteredPackages?.Select(CreateComponentObject).ToList() ?? new List<Component>();

                var vulnerabilities = filteredPackages?.SelectMany(CreateVulnerabilityObjects).ToList() ?? new List<Vulnerability>();

                var dependencies = filteredPackages?.Select(CreateVexDependencyObject).ToList() ?? new List<VexDependency>();

                var bom = new Bom
                {
                    Metadata = metaData ?? new Metadata
                    {
                        Timestamp = DateTime.UtcNow.ToString(TimeStampFormat),
                        Component = new Component
                        {
                            BomRef = scanId,
                            Type = ComponentType,
                            Name = scanId,
                            Version = ReportVersion
                        },
                        Tools = new List<Tool> { new() }
                    },
                    Components = components,
                    Dependencies = dependencies,
                    Vulnerabilities = vulnerabilities
                };

                return bom;
            }
            catch (Exception ex) {
                // The exception object itself is passed here, so the logged entry carries the
                // stack trace as well as the message.
                _logger.LogError(ex, "Creating CycloneDX report by scan ID failed with error: {_message}", ex.Message);
                throw;
            }
        }


        /// <summary>
        /// The name is built as the file name with spaces turned into underscores, a hyphen, the
        /// scan's start date, and ".json". Example: a file named "my report" gives
        /// "my_report-&lt;yyyy-MM-dd&gt;.json". If no scan is found, today's UTC date is used.
        /// </summary>
        public async Task<string> CreateReportFileNameByScanId(jalridex.mdss.database.common.File file, CancellationToken cancellationToken = default)
        {
            var sqlScan= await _scanRepository.GetById(file.ScanId, cancellationToken);

            var fileName = ReplaceWhiteSpaces(file.Name);

            var date = (sqlScan?.StartTime.Date ?? DateTime.UtcNow.Date).ToString("yyyy-MM-dd");

            return $"{fileName}-{date}.json";
        }


        /// <summary>
        /// Example: Connection "Dev Ops", Repository "web app" and reference "main" give
        /// "Dev_Ops-web_app-main_&lt;scan date&gt;.json". The reference is used as passed, even a
        /// placeholder. With no matching entry, the null parts become empty, giving "--main_.json".
        /// </summary>
        public async Task<string> CreateReportFileName(string repoId, string reference)
        {
            var packages = await _packagesRepository.GetFilteredPackages(p => p.Repositories != null && p.Repositories.Count > 0);
            var filteredPackages = FilterPackagesByRepoIdAndReference(packages, repoId, reference);
            var package = filteredPackages.FirstOrDefault();
            var repositoryReference = GetRepositoryReference(package, repoId, reference);

            var connection = ReplaceWhiteSpaces(repositoryReference?.Connection);
            var repository = ReplaceWhiteSpaces(repositoryReference?.Repository);
            var date = repositoryReference?.Scanned.Date.ToString("yyyy-MM-dd");

            return $"{connection}-{repository}-{reference}_{date}.json";
        }


        private static List<Package> FilterPackagesByScanId(List<Package> packages, string scanId)
        {
            // A package is kept when any one of its repository entries lists the scan ID.
            return packages.Where(p => p.Repositories.Any(r => r.ScanIds.Contains(scanId)))
                               .ToList();
        }


        /// <summary>
        /// Only the first package is examined, and its first entry listing the scan ID is returned.
        /// The callers pass a list already filtered by that same ID.
        /// </summary>
        private static RepositoryReference? GetFirstRepositoryReferenceForScan(List<Package> packages, string scanId)
        {
            var first = packages.FirstOrDefault();
            if (first == null)
            {
                return null;
            }
            var repositories = first.Repositories;
            if (repositories == null)
            {
                return null;
            }
            return repositories.FirstOrDefault(r => r.ScanIds.Contains(scanId));
        }


        private static List<Package> FilterPackagesByRepoIdAndReference(List<Package> filteredPackages, string repoId, string reference)
        {
            var convertedReference = ConvertReference(reference);

            // A null converted reference means "any reference", so only the repository ID is
            // compared.
            return (convertedReference != null)
                    ? filteredPackages.Where(p => p.Repositories.Any(r => r.RepositoryId == repoId && r.Reference == convertedReference)).ToList()
                    : filteredPackages.Where(p => p.Repositories.Any(r => r.RepositoryId == repoId)).ToList();
        }

        /// <summary>
        /// Returns null for null, blank, or any text containing "unknown" or "n/a", in any case.
        /// Because the test is Contains, "feature/unknown-fix" also becomes null, while "main" is
        /// returned unchanged.
        /// </summary>
        private static string? ConvertReference(string? reference)
        {
            return string.IsNullOrWhiteSpace(reference) ||
                reference.Contains("Unknown", StringComparison.OrdinalIgnoreCase) ||
                reference.Contains("N/A", StringComparison.OrdinalIgnoreCase)
                ? null : reference;
        }

        private static RepositoryReference? GetRepositoryReference(Package? package, string repoId, string reference)
        {
            if (package == null)
            {
                return null;
            }

            var repositories = package.Repositories;

            if (repositories == null)
            {
                return null;
            }

            var convertedReference = ConvertReference(reference);
            // Applies the same reference rule as FilterPackagesByRepoIdAndReference, so the entry
            // chosen agrees with the filter that selected the package.
            return repositories.Where(repo => repo.RepositoryId == repoId && (convertedReference == null || repo.Reference == convertedReference)).FirstOrDefault();
        }

        private static string ReplaceWhiteSpaces(string? name)
        {
            // Only space characters are replaced; other whitespace is kept. Null gives an empty
            // string.
            return name?.Replace(' ', '_') ?? "";
        }

        private static Metadata CreateMetadataObject(RepositoryReference repositoryReference)
        {
            var metadata = new Metadata();

            // ToUniversalTime treats a value of unspecified kind as local time before converting
            // it.
            metadata.Timestamp = repositoryReference.Scanned.ToUniversalTime().ToString(TimeStampFormat);

            // The component's version is the raw repository reference, and its bom-ref joins the
            // repository ID and reference with a colon.
            metadata.Component = new()
            {
                BomRef = GetMetadataBomRef(repositoryReference),
                Type = ComponentType,
                Name = repositoryReference.Repository,
                Version = repositoryReference.Reference
            };
            metadata.Tools = [new()];

            return metadata;
        }

        private static string GetMetadataBomRef(RepositoryReference repositoryReference)
        {
            return $"{repositoryReference.RepositoryId}:{repositoryReference.Reference}";
        }

        private static Component CreateComponentObject(Package package)
        {
            // The same package URL string serves as both the bom-ref and the purl, and
            // vulnerabilities and dependencies refer to it.
            string bomRef = GetComponentBomRef(package);
            var licenses = ToLicenseWrapper(package.Licenses);

            return new()
            {
                BomRef = bomRef,
                Type = PackageType,
                Name = package.Name,
                Version = package.Version,
                Purl = bomRef,
                Licenses = licenses
            };
        }

        /// <summary>
        /// Allowed licenses come first, then blocked ones. Each becomes a license entry named by
        /// its Id, so the allowed or blocked split is not kept in the output.
        /// </summary>
        private static List<LicenseWrapper> ToLicenseWrapper(Licenses? licenses)
        {
            // null→ empty array

            return (licenses?.Allowed ?? [])
                    .Concat(licenses?.Blocked ?? [])
                    .Select(license => new LicenseWrapper
                    {
                        License = new()
                        {
                            Name = license.Id
                        }
                    }).ToList();
        }

        private static List<Vulnerability> CreateVulnerabilityObjects(Package package)
        {

            return package.Vulnerabilities?.Select(cve => CreateVulnerabilityObject(cve, package)).ToList() ?? new List<Vulnerability>();

        }

        private static Vulnerability CreateVulnerabilityObject(Cve cve, Package package)
        {
            var ratings = new List<Rating>();

            if (cve.Ratings?.Count > 0)
            {
                // Each stored rating falls back to the CVE's own severity and source when its own
                // are missing. Severities are lowercased enum names.
                ratings.AddRange(cve.Ratings.Select(r => new Rating
                {
                    Severity = r.Severity?.ToLower() ?? cve.Severity.ToString().ToLower(),
                    Source = new()
                    {
                        Name = r.Source?.Name ?? cve.Source
                    },
                    Score = r.Score,
                    Method = r.Method
                }));
            }
            else
            {
                // With no stored ratings, a single rating is built from CVE-level data, with no
                // score or method.
                ratings.Add(new()
                {
                    Severity = cve.Severity.ToString().ToLower(),
                    Source = new()
                    {
                        Name = cve.Source
                    }
                });
            }

            // Only CWE entries that parse as integers are kept: "79" becomes 79, while "CWE-79" is
            // dropped. The single affects entry marks this package's version as affected.
            return new()
            {
                Id = cve.Id,
                Recommendation = GetVexRecommendation(cve, package),
                Source = new()
                {
                    Name = cve.Source
                },
                Ratings = ratings,
                Affects = [new()
                {
                    // This reference equals the component's bom-ref, which ties the vulnerability
                    // to its component in the same report.
                    Ref = GetComponentBomRef(package),
                    Versions = [new()
                    {
                        Version = package.Version,
                        Status = AffectsStatus,
                    }]
                }],
                Cwes = cve.Cwes?.Where(cwe => int.TryParse(cwe, out _)).Select(int.Parse).ToList() ?? new List<int>()
            };
        }

        private static VexDependency CreateVexDependencyObject(Package package)
        {
            VexDependency vexDependency = new() { Ref = GetComponentBomRef(package) };

            // Dependency references use the same package URL format. They line up with a component
            // only when a package with that ecosystem, name and version is also in the report.
            vexDependency.DependsOn = package.Dependencies?.Select(GetDependencyRef).ToList() ?? new List<string>();

            return vexDependency;
        }

        private static string GetComponentBomRef(Package package)
        {
            return $"pkg:{package.Ecosystem}/{package.Name}@{package.Version}";
        }

        private static string GetDependencyRef(Dependency dependency)
        {
            return $"pkg:{dependency.Ecosystem}/{dependency.PackageName}@{dependency.PackageVersion}";
        }

        private static string GetVexRecommendation(Cve cve, Package package)
        {
            // If FixedVersion is null, interpolation leaves the text ending in "to version " with
            // nothing after it.
            return $"Upgrade {package.Name} to version {cve.FixedVersion}";
        }
    }
}
