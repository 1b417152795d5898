/*
 * Collects scan, file and package data through mediator queries and repositories, and turns it
 * into the models behind three PDF reports: all scans grouped by connection, a single-scan
 * overview with file lists, and an SBOM package list. The public Get methods fetch the scan first,
 * then build a shared PdfSummary through GetPdfSummary plus per-item rows, with links built under
 * a caller-supplied base address. Static helpers turn flags or BlockedReason strings into fixed
 * "found"/"not found" messages, fill in zero vulnerability counts where data is missing, and
 * shorten long direct-file names to a fixed width. Report file names use a local timestamp, and
 * MeasureTextHeight wraps text with PdfSharp so layout code can size boxes. The only state is the
 * injected dependencies and a static regex, so calls can come in any order.
 */
using System.Text;
using System.Text.RegularExpressions;
using Mddso.Common.Configurations;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Data.Repositories.Generics;
using Mddso.Common.Helpers;
using Mddso.Common.Models;
using Mddso.Common.Models.Packages;
using Microsoft.IdentityModel.Tokens;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Pdf;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Mediator.Scans.GetFiles;
using Jalridex.Mddso.Api.Mediator.Scans.GetScanOverview;
using Jalridex.Mddso.Api.Mediator.Scans.GetScans;
using Jalridex.Mddso.Api.Models.Generation.PDF;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using IFileRepository = jalridex.mdss.database.common.IFileRepository;

namespace Jalridex.Mddso.Api.Helpers.Generation
{
    public partial class PdfBuilderHelper : IPdfBuilderHelper
    {
        private readonly MediatR.IMediator _mediator;
        private readonly Microsoft.Extensions.Logging.ILogger<PdfBuilderHelper> _logger;
        private readonly IFileAdvancedRepository _fileRepository;
        private readonly IFileRepository _simpleFileRepository;
        private readonly IPackageRepository _packagesRepository;
        private readonly IGlobalLabelKeysRepository _globalLabelKeysRepository;
        /// <summary>
        /// Rows requested per repository call while GetFilesForPdf pages through a scan's results.
        /// </summary>
        private const int PdfFilePageSize = 200;
        /// <summary>
        /// Longest display name kept for direct-file repositories; GetDisplayRepositoryName cuts
        /// longer names so the path plus its ".. +N more" suffix fits in this many characters.
        /// </summary>
        private const int DirectFileTitleMaxLength = 80;
        /// <summary>
        /// Matches a trailing ", +N more" marker and captures N in the "hidden" group;
        /// SplitDirectFileName uses it to tell shown entries from hidden ones.
        /// </summary>
        private static readonly Regex DirectFileOverflowSuffixRegex = DirectFileOverviewSuffixRegex();
        /// <summary>
        /// These four messages are shown in the report and are also compared by
        /// CountScansWithIssues, so each row must get its text from the CreateThreatsMessage and
        /// CreateSecretsMessage helpers for the count to work.
        /// </summary>
        private const string ThreatsFound = "Threats Found";
        private const string NoThreatsFound = "No Threats Found";
        private const string SecretsFound = "Secrets Found";
        private const string NoSecretsFound = "No Secrets Found";

        public PdfBuilderHelper(MediatR.IMediator mediator, Microsoft.Extensions.Logging.ILogger<PdfBuilderHelper> logger,
            IFileAdvancedRepository fileRepository, IFileRepository simpleFileRepository, IPackageRepository packagesRepository,
            IGlobalLabelKeysRepository globalLabelKeysRepository
            )
        {
            _mediator = mediator;
            _logger = logger;
            _fileRepository = fileRepository;
            _simpleFileRepository = simpleFileRepository;
            _packagesRepository = packagesRepository;
            _globalLabelKeysRepository = globalLabelKeysRepository;
        }

        /// <summary>
        /// Sends one scans query, groups the results by connection name, and builds one block per
        /// connection holding a summary and one row per scan. Totals count every row and the rows
        /// with at least one issue. Any failure is logged by message and rethrown.
        /// </summary>
        public async Task<PdfAllScansInformation> GetPdfAllScansInformation(
            AllScansPdfDto queryParams,
            CancellationToken cancellationToken)
        {
            try
            {
                var scanResponse = await _mediator.Send(new GetScansQueryRequest { ScanProperties = queryParams }, cancellationToken);

                // If the response has no ScanResults, an empty grouping is used, so the report has
                // zero connections and both totals are 0 instead of failing.
                var scansByConnection = scanResponse.ScanResults?.GroupBy(scan => scan.Repository.ConnectionName)
                    ?? Array.Empty<IGrouping<string, ScanResultDto>>();

                var connectionScans = new List<PdfConnectionScanInformation>();

                foreach (var connectionGroup in scansByConnection)
                {
                    // First cannot fail here, because GroupBy never yields an empty group. The
                    // summary and connection type come only from the newest scan by ScannedOn, so
                    // older scans of the same connection have no effect on them.
                    var latestScan = connectionGroup.OrderByDescending(scan => scan.ScanInformation.ScannedOn).First();
                    var summary = GetPdfSummary(latestScan);
                    var connectionType = GetConnectionType(latestScan.Repository.ProtocolType);
                    var scans = new List<PdfScan>();
                    // Rows keep the order of the query response inside each group; they are not
                    // sorted by date.
                    foreach (var scanResult in connectionGroup)
                    {
                        var scan = GetPdfScan(scanResult, queryParams.ProductAddress);
                        scans.Add(scan);
                    }
                    var connectionScan = new PdfConnectionScanInformation
                    {
                        Summary = summary,
                        ConnectionType = connectionType,
                        Scans = scans
                    };
                    connectionScans.Add(connectionScan);
                }

                // Flattening every connection's rows makes TotalScans equal to the number of scan
                // results returned by the query.
                var totalScans = connectionScans.SelectMany(connectionScan => connectionScan.Scans).ToList();

                return new PdfAllScansInformation
                {
                    ConnectionScans = connectionScans,
                    TotalScans = totalScans.Count,
                    ScansWithIssues = CountScansWithIssues(totalScans)
                };
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the bare throw rethrows the original
                // exception with its stack trace intact.
                _logger.LogError("Getting pdf all scans information failed with error: {_message}", e.Message);
                throw;
            }
        }

        /// <summary>
        /// Loads the scan overview, then two file lists, and builds totals over both lists. A
        /// missing ScanResults is logged and gives an empty PdfOverviewInformation instead of an
        /// exception, unlike the SBOM path. The paged repository list from GetFilesForPdf is stored
        /// as ContainerFiles, and the mediator list from GetContainerFilesForPdf is stored as
        /// BinariesFiles.
        /// </summary>
        public async Task<PdfOverviewInformation> GetPdfOverviewInformation(string scanId, string hostUrl, CancellationToken cancellationToken)
        {
            var scanResponse = await _mediator.Send(new GetScanOverviewQueryRequest() { Id = scanId },
                cancellationToken);

            var scanResults = scanResponse.ScanResults;
            if (scanResults == null)
            {
                _logger.LogError("Scan results not found for scan with id: {_id}", scanId);
                return new PdfOverviewInformation();    
            }
            // For hostUrl "H", partialUrl is "H/reports", and each file link becomes
            // "H/reports/{scanId}/file/{id}".
            var partialUrl = $"{hostUrl}/reports";

            var containerFiles = await GetFilesForPdf(scanId, partialUrl, cancellationToken);

            // The two file loads are awaited one after the other, not in parallel.
            var binariesFiles = await GetContainerFilesForPdf(scanId, partialUrl, cancellationToken);

            // GetPdfSummary throws NotSupportedException for protocol types it does not list, and
            // that exception leaves this method uncaught.
            var summary = GetPdfSummary(scanResults);

            // TotalFiles and BlockedFiles add up the two lists, so a file present in both lists is
            // counted twice.
            PdfOverviewInformation overviewInformation = new()
            {
                ContainerFiles = containerFiles,
                BinariesFiles = binariesFiles,
                TotalFiles = containerFiles.Count + binariesFiles.Count,
                BlockedFiles = containerFiles.Count(file => file.IsBlocked) + binariesFiles.Count(file => file.IsBlocked),
                Summary = summary,
            };

            return overviewInformation;
        }
        /// <summary>
        /// Builds the SBOM report for a whole scan. The overview response is fetched, SBOM author
        /// and timestamp data is attached to it, and packages linked to the scan's repository and
        /// reference are listed. The optional scannedFileName only affects the summary. A missing
        /// scan or any other failure is logged and rethrown.
        /// </summary>
        public async Task<PdfSbomInformation> GetPdfSbomInformation(string scanId, string productAddress, CancellationToken cancellationToken, string? scannedFileName = null)
        {
            try
            {
                var scanResponse = await _mediator.Send(new GetScanOverviewQueryRequest { Id = scanId },
                    cancellationToken);

                var scanResults = scanResponse.ScanResults;
                if (scanResults == null)
                {
                    _logger.LogError("Scan results not found for scan with id: {_id}", scanId);
                    // This exception is caught by the handler below, logged with the scan id, and
                    // rethrown to the caller.
                    throw new Exception("Scan results returned null");
                }

                // Package links are built under "{productAddress}/reports/packages".
                var partialUrl = $"{productAddress}/reports/packages";

                // This changes the ScanResultDto from the response and must run before
                // GetPdfSummary, because the summary reads its SBOM fields from SbomDocument.
                scanResults.SbomDocument = await GetSbomDocumentInfo(scanId, cancellationToken);

                var packages = await GetPackagesForPdf(scanResults, partialUrl);
                var summary = GetPdfSummary(scanResults, scannedFileName);
                var sbomInformation = new PdfSbomInformation
                {
                    Summary = summary,
                    Packages = packages,
                    TotalPackages = packages.Count,
                    VulnerablePackages = packages.Count(p => !p.Package.Vulnerabilities.IsNullOrEmpty())
                };

                return sbomInformation;
            }
            catch (Exception e)
            {
                _logger.LogError("Getting pdf sbom information failed with error: {_message} for scan with id {_id}", e.Message, scanId);
                throw;
            }

        }
        /// <summary>
        /// Copies repository, scan, workflow and SBOM fields into one summary that all three
        /// reports share. ItemPrefix names the unit that was scanned: storage and artifact
        /// protocols give "File", container hosts and registries give "Layer", and any other
        /// protocol throws NotSupportedException. That exception stops whichever report is being
        /// built, whereas GetConnectionType maps unknown protocols to None.
        /// </summary>
        private static PdfSummary GetPdfSummary(ScanResultDto scanResults, string? scannedFileName = null)
        {
            var pdfSummaryReport = new PdfSummary
            {
                ConnectionName = scanResults.Repository.ConnectionName,
                RepositoryName = GetDisplayRepositoryName(scanResults.Repository.RepositoryName, scanResults.Repository.ProtocolType),
                RepositoryReference = scanResults.Repository.RepositoryReference,
                ProtocolType = scanResults.Repository.ProtocolType,
                ThreatsMessage = CreateThreatsMessage(scanResults.ScanInformation.Malware),
                SecretsMessage = CreateSecretsMessage(scanResults.ScanInformation.Secret),
                VulnerabilityIssues = scanResults.ScanInformation.VulnerabilityIssues,
                TriggerEvent = scanResults.ScanInformation.TriggerEvent,
                WorkflowUsed = scanResults.ScanInformation.Workflow.WorkflowName,
                Remediations = GetRemediations(scanResults),
                ItemPrefix = scanResults.Repository.ProtocolType switch
                {
                    ProtocolType.AWS_S3or_File or
                        ProtocolType.AWS_DefaultCredentials or
                        ProtocolType.Direct_File or
                        ProtocolType.DirectFile or
                        ProtocolType.Azure_Blob_Storage or
                        ProtocolType.M2_Artifactory or
                        ProtocolType.Nexus_Container_Registry or
                        ProtocolType.GitLab_Registry or
                        ProtocolType.GoogleArtifactRegistry or
                        ProtocolType.ApacheArtifactory or
                        ProtocolType.Generic_Artifact_Registry => "File",
                    ProtocolType.Registry_HTTP or
                        ProtocolType.Docker_Daemon_TCP or
                        ProtocolType.Docker_Hub or
                        ProtocolType.AWS_ECR or
                        ProtocolType.Podman_TCP or
                        ProtocolType.Azure_Container_Registry or
                        ProtocolType.Quay_Registry => "Layer",
                    _ => throw new NotSupportedException($"Unsupported protocol type : {scanResults.Repository.ProtocolType}"),
                },
                Metadata = scanResults.Metadata,
                ScannedOn = scanResults.ScanInformation.ScannedOn,
                SbomAuthor = scanResults.SbomDocument?.AuthorName,
                SbomAuthorTool = scanResults.SbomDocument?.AuthorTool,
                SbomTimestamp = scanResults.SbomDocument?.Timestamp,
                ScannedFileName = scannedFileName
            };

            return pdfSummaryReport;
        }
        /// <summary>
        /// Builds one row of the all-scans report. It reuses the same message, remediation and
        /// count helpers as the summary, and adds a link, a formatted scan time and the IDs of
        /// blocked licenses.
        /// </summary>
        private static PdfScan GetPdfScan(ScanResultDto scanResults, string productAddress)
        {
            var scan = new PdfScan()
            {
                ScannedReference = CreateScannedReference(GetDisplayRepositoryName(scanResults.Repository.RepositoryName, scanResults.Repository.ProtocolType), scanResults.Repository.RepositoryReference),
                WorkflowUsed = scanResults.ScanInformation.Workflow.WorkflowName,
                ThreatsMessage = CreateThreatsMessage(scanResults.ScanInformation.Malware),
                SecretsMessage = CreateSecretsMessage(scanResults.ScanInformation.Secret),
                ScannedOn = scanResults.ScanInformation.ScannedOn.ToString("yyyy-MM-dd HH:mm:ss"),
                Link = CreateScanLink(scanResults, productAddress),
                LicenseRisk = scanResults.ScanInformation.Licenses.Blocked.Select(license => license.Id).ToList(),
                Remediations = GetRemediations(scanResults),
                HasVulnerablePackages = scanResults.ScanInformation.Package.VulnerablePackages != 0,
                IsScanFailedOrCancelled = scanResults.ScanStatus.ScanningState is "Cancelled" or "Failed",
                VulnerabilityCounts = MapToVulnerabilityCounts(scanResults.ScanInformation.VulnerabilityIssues),
                ScanStatus = scanResults.ScanStatus.ScanningState
            };

            return scan;
        }

        /// <summary>
        /// For name "app" and reference "v1" the result is "app:v1"; a null or empty reference
        /// returns just "app".
        /// </summary>
        internal static string CreateScannedReference(string name, string reference)
        {
            return !string.IsNullOrEmpty(reference) ? $"{name}:{reference}" : name;
        }

        /// <summary>
        /// Only direct-file names longer than 80 characters are changed; every other protocol, and
        /// null or empty names, pass through unchanged. Example: a 100-character name listing 3
        /// paths with no marker gives cap 3 and suffix ".. +3 more" (10 characters). The path is
        /// cut to 70 characters, and trailing spaces and commas are trimmed, so the result is at
        /// most 80 characters.
        /// </summary>
        internal static string GetDisplayRepositoryName(string repositoryName, ProtocolType protocolType)
        {
            if (protocolType is not (ProtocolType.Direct_File or ProtocolType.DirectFile) || string.IsNullOrEmpty(repositoryName) || repositoryName.Length <= DirectFileTitleMaxLength)
            {
                return repositoryName;
            }

            var (path, cap) = SplitDirectFileName(repositoryName);
            // The number in the suffix is the cap from SplitDirectFileName, which is the total of
            // shown and hidden entries.
            var suffix = $".. +{cap} more";
            // Math.Max keeps the slice length from going negative if the suffix were ever longer
            // than the limit.
            var maxPathLength = Math.Max(0, DirectFileTitleMaxLength - suffix.Length);
            var trimmedPath = path.Length <= maxPathLength ? path : path[..maxPathLength].TrimEnd(' ', ',');
            return trimmedPath + suffix;
        }

        /// <summary>
        /// Returns the name without any ", +N more" marker, together with the total number of
        /// entries it stands for. "a, b, +5 more" gives ("a, b", 7): two shown entries plus five
        /// hidden. "a, b, c" gives ("a, b, c", 3). Null or empty gives an empty path and 0.
        /// </summary>
        internal static (string Path, int Cap) SplitDirectFileName(string repositoryName)
        {
            if (string.IsNullOrEmpty(repositoryName))
            {
                return (repositoryName ?? string.Empty, 0);
            }

            var overflowMatch = DirectFileOverflowSuffixRegex?.Match(repositoryName);
            if (overflowMatch is not null && overflowMatch.Success)
            {
                var path = repositoryName[..overflowMatch.Index];
                // Entries are split only on ", " (a comma followed by one space), so paths joined
                // by a bare comma count as one entry.
                var visibleCount = path.Split(", ", StringSplitOptions.RemoveEmptyEntries).Length;
                // The group holds only digits, but int.Parse throws OverflowException if the
                // number is larger than int can hold.
                var hiddenCount = int.Parse(overflowMatch.Groups["hidden"].Value);
                return (path, visibleCount + hiddenCount);
            }

            return (repositoryName, repositoryName.Split(", ", StringSplitOptions.RemoveEmptyEntries).Length);
        }

        /// <summary>
        /// Points at the report page for this scan:
        /// "{productAddress}/reports/{RepositoryId}/{ScanId}".
        /// </summary>
        private static string CreateScanLink(ScanResultDto scanResults, string productAddress)
        {
            return $"{productAddress}/reports/{scanResults.Repository.RepositoryId}/{scanResults.ScanId}";
        }

        /// <summary>
        /// Sorts protocols into registry, host or file storage for grouping in the all-scans
        /// report. Unlisted protocols map to None rather than throwing. M2_Artifactory and the
        /// other artifact registries count as Registry here, while GetPdfSummary labels their items
        /// "File".
        /// </summary>
        internal static StorageContentType GetConnectionType(ProtocolType protocolType)
        {
            return protocolType switch
            {
                ProtocolType.M2_Artifactory or
                ProtocolType.Nexus_Container_Registry or
                ProtocolType.GitLab_Registry or
                ProtocolType.GoogleArtifactRegistry or
                ProtocolType.ApacheArtifactory or
                ProtocolType.Generic_Artifact_Registry => StorageContentType.Registry,
                ProtocolType.Registry_HTTP or
                ProtocolType.Docker_Daemon_TCP or
                ProtocolType.Docker_Hub or
                ProtocolType.AWS_ECR or
                ProtocolType.Podman_TCP or
                ProtocolType.Azure_Container_Registry or
                ProtocolType.Quay_Registry => StorageContentType.Host,
                ProtocolType.AWS_S3or_File or
                ProtocolType.AWS_DefaultCredentials or
                ProtocolType.Direct_File or
                ProtocolType.DirectFile or
                ProtocolType.Azure_Blob_Storage => StorageContentType.File,
                _ => StorageContentType.None
            };
        }

        /// <summary>
        /// A scan is counted once if it has a threat message, a secret message, at least one
        /// blocked license, or vulnerable packages. Per-severity counts and failed or cancelled
        /// states are not considered.
        /// </summary>
        internal static int CountScansWithIssues(List<PdfScan> scans)
        {
            return scans.Count(scan => scan.ThreatsMessage == ThreatsFound ||
                                       scan.SecretsMessage == SecretsFound ||
                                       scan.LicenseRisk.Count != 0 ||
                                       scan.HasVulnerablePackages);
        }

        /// <summary>
        /// Issues a single files query for the scan, with archives included and packages excluded;
        /// no paging is done here. Blocked files come first. Because LINQ ordering is stable, files
        /// within each group stay in query order.
        /// </summary>
        private async Task<List<PdfFile>> GetContainerFilesForPdf(string scanId, string partialUrl, CancellationToken cancellationToken)
        {
            var filesResponse = await _mediator.Send(
                new GetFilesByScanIdQuery() { ScanId = scanId, IncludeArchives = true, IncludePackages = false },
                cancellationToken);

            var pdfFiles = new List<(PdfFile File, int Blocked)>();

            foreach (var file in filesResponse.Files)
            {
                // Links use the file's ScanResultId, whereas GetFilesForPdf uses the repository
                // row Id.
                var fileLink = $"{partialUrl}/{scanId}/file/{file.ScanResultId}";

                PdfFile pdfFile = new()
                {
                    Name = file.FileName,
                    ThreatsMessage = CreateThreatsMessage(file.IsMalware),
                    SecretsMessage = CreateSecretsMessage(file.HasSecrets),
                    IsBlocked = file.Blocked,
                    Hash = file.Hash,
                    Link = fileLink,
                    LicenseRisk = file.Licenses?.Blocked?.Select(l => l.Id).ToList() ?? new List<string>(),
                    VulnerabilityCounts = new VulnerabilityCountsRest
                    {
                        Critical = file.VulnerabilityIssues.Critical,
                        High = file.VulnerabilityIssues.High,
                        Medium = file.VulnerabilityIssues.Medium,
                        Low = file.VulnerabilityIssues.Low,
                        Unknown = file.VulnerabilityIssues.Unknown
                    }
                };

                // Adding file information to the list
                pdfFiles.Add((pdfFile, file.Blocked ? 1 : 0));
            }

            return pdfFiles.OrderByDescending(x => x.Blocked).Select(x => x.File).ToList();
        }

        /// <summary>
        /// Reads the scan's file results page by page, starting at page 0 with 200 rows per page,
        /// until the repository reports no more items. Each entry keeps its ScanAllResultI value (0
        /// when missing), and the list is returned sorted by that value, highest first.
        /// </summary>
        private async Task<List<PdfFile>> GetFilesForPdf(string scanId, string partialUrl, CancellationToken cancellationToken)
        {
            var pdfFiles = new List<(PdfFile File, int MultiScanRiskLevel)>();
            int page = 0;

            // If the token is cancelled, the loop stops and returns only the rows gathered so far
            // without throwing; a token cancelled before the first call gives an empty list.
            while (!cancellationToken.IsCancellationRequested)
            {
                var filesResponse = await _fileRepository.GetScanResultsByScanId(
                    scanId,
                    new QueryOptions
                    {
                        Page = page,
                        PageSize = PdfFilePageSize,
                        Search = null
                    },
                    cancellationToken);

                foreach (var file in filesResponse.Items)
                {
                    var fileLink = $"{partialUrl}/{scanId}/file/{file.Id}";
                    var coreResult = file.CoreResult;

                    var pdfFile = new PdfFile
                    {
                        Name = coreResult?.FileInfo?.DisplayName ?? "N/A",
                        ThreatsMessage = CreateThreatsMessage(coreResult?.ProcessInfo?.BlockedReason),
                        SecretsMessage = CreateSecretsMessage(coreResult?.ProcessInfo?.BlockedReason),
                        IsBlocked = IsBlocked(coreResult?.ProcessInfo?.Result),
                        Hash = coreResult?.FileInfo?.Sha256 ?? "N/A",
                        Link = fileLink,
                        LicenseRisk = coreResult?.SbomInfo?.OverviewReport?.Packages?
                            .SelectMany(package => package?.Licenses?.Blocked ?? Array.Empty<LicenseInfo>())
                            .Select(license => license.Id ?? string.Empty)
                            .Distinct()
                            .ToList() ?? new List<string>(),
                        VulnerabilityCounts = MapToVulnerabilityCounts(coreResult?.SbomInfo?.FinalVerdict?.VulnerabilityCounts)
                    };

                    // ScanAllResultI serves only as the sort key and is dropped from the result.
                    pdfFiles.Add((pdfFile, coreResult?.ScanResults?.ScanAllResultI ?? 0));
                }

                if (!filesResponse.HasMoreItems)
                {
                    break;
                }

                // Pages are zero-based, so the second request asks for page 1.
                page++;
            }

            return [.. pdfFiles.OrderByDescending(x => x.MultiScanRiskLevel).Select(x => x.File)];
        }

        /// <summary>
        /// Calls the repository with null query options and takes author and timestamp from the
        /// first file whose SBOM overview report is present. Returns null when no file has one,
        /// which leaves the summary's SBOM fields null.
        /// </summary>
        private async Task<SbomDocumentInfo?> GetSbomDocumentInfo(string scanId, CancellationToken cancellationToken)
        {
            var filesResult = await _fileRepository.GetScanResultsByScanId(
                scanId,
                null,
                cancellationToken);

            var overviewReport = filesResult.Items
                .Select(file => file.CoreResult?.SbomInfo?.OverviewReport)
                .FirstOrDefault(report => report != null);

            if (overviewReport == null)
            {
                return null;
            }

            return new SbomDocumentInfo
            {
                AuthorName = overviewReport.Author?.Name,
                AuthorTool = overviewReport.Author?.Tool,
                Timestamp = overviewReport.Timestamp
            };
        }

        /// <summary>
        /// Loads every package that has at least one repository, then keeps in memory only those
        /// linked to this scan's repository id with a matching normalized reference. Label key IDs
        /// are resolved to global key names, a link is built for each package, and vulnerable
        /// packages are listed first, in stable order.
        /// </summary>
        private async Task<List<PdfPackage>> GetPackagesForPdf(ScanResultDto scanResults, string partialUrl)
        {
            var pdfPackages = new List<PdfPackage>();

            // Load packages with their repositories and filter in memory
            var allPackages = await _packagesRepository.GetFilteredPackages(
                p => p.Repositories != null && p.Repositories.Count > 0);

            // Because of NormalizeReference, a package stored with reference "N/A" or "Unknown"
            // matches a scan whose reference is empty or null, and the reverse.
            var packages = allPackages.Where(p => p.Repositories.Any(r =>
                r.RepositoryId == scanResults.Repository.RepositoryId &&
                NormalizeReference(r.Reference) == NormalizeReference(scanResults.Repository.RepositoryReference)
            )).ToList();

            var labelKeys = packages.SelectMany(p => p.Labels ?? new List<PackageLabel>()).Select(l => l.Key).ToHashSet();
            var globalLabelKeyNames = new Dictionary<string, string>();

            // Global label keys are fetched only when at least one matched package has labels.
            if (labelKeys.Count > 0)
            {
                var allGlobalKeys = await _globalLabelKeysRepository.GetAllGlobalLabelKeys();
                foreach (var gk in allGlobalKeys.Where(k => labelKeys.Contains(k.Id)))
                {
                    // The indexer overwrites, so if two global keys share an Id, the last name
                    // read wins.
                    globalLabelKeyNames[gk.Id] = gk.Name;
                }
            }

            foreach (var package in packages)
            {
                // Version "1.2.3" becomes "1_2_3" before escaping; a null version becomes "N/A".
                var packageVersion = Uri.EscapeDataString(package.Version?.Replace('.', '_') ?? "N/A");
                // Only "/" in the package name is encoded, so "@scope/pkg" becomes "@scope%2Fpkg";
                // the ecosystem is inserted as it is.
                var packageLink = $"{partialUrl}/{package.Ecosystem}/{package.Name.Replace("/", "%2F")}/{packageVersion}";

                var pdfLabels = new List<string>();
                foreach (var label in package.Labels ?? new List<PackageLabel>())
                {
                    // A key ID with no matching global key leaves key null, so the label reads ":
                    // value". With global name "Env" for key "k1" and value "prod", it reads "Env:
                    // prod".
                    globalLabelKeyNames.TryGetValue(label.Key, out var key);
                    pdfLabels.Add(key + ": " + label.Value);
                }

                var pdfPackage = new PdfPackage
                {
                    Package = package,
                    Link = packageLink,
                    CustomLabels = pdfLabels
                };

                pdfPackages.Add(pdfPackage);
            }

            return pdfPackages.OrderByDescending(p => !p.Package.Vulnerabilities.IsNullOrEmpty()).ToList();
        }

        /// <summary>
        /// Treats null, "", "N/A" and "Unknown" as the same empty reference; any other value is
        /// returned unchanged, and the comparison is case-sensitive.
        /// </summary>
        internal static string NormalizeReference(string reference) => reference is null or "" or "N/A" or "Unknown" ? "" : reference;

        /// <summary>
        /// Used where the scan or file already provides a malware flag; the string overload below
        /// handles rows that have only a BlockedReason.
        /// </summary>
        internal static string CreateThreatsMessage(bool isMalwareFound)
        {
            return isMalwareFound ? ThreatsFound : NoThreatsFound;
        }

        internal static string CreateThreatsMessage(string? blockedReason)
        {
            // True only when the reason contains "Infected" with that exact casing.
            return BlockedReasonContains(blockedReason, "Infected") ? ThreatsFound : NoThreatsFound;
        }

        internal static string CreateSecretsMessage(bool isSecretFound)
        {
            return isSecretFound ? SecretsFound : NoSecretsFound;
        }

        internal static string CreateSecretsMessage(string? blockedReason)
        {
            // True only when the reason contains "Sensitive Data Found" with that exact casing.
            return BlockedReasonContains(blockedReason, "Sensitive Data Found") ? SecretsFound : NoSecretsFound;
        }

        /// <summary>
        /// Case-sensitive ordinal substring match against the raw BlockedReason value.
        /// </summary>
        private static bool BlockedReasonContains(string? blockedReason, string token)
        {
            // A null or empty reason gives false before Contains is called.
            return !string.IsNullOrEmpty(blockedReason) && blockedReason.Contains(token, StringComparison.Ordinal);
        }

        /// <summary>
        /// Exact, case-sensitive match; null and any other result string give false.
        /// </summary>
        internal static bool IsBlocked(string? result)
        {
            return result == "Blocked";
        }

        /// <summary>
        /// Keeps only enabled remediations and removes every "Remediation" from each type name, so
        /// "EmailRemediation" becomes "Email".
        /// </summary>
        private static List<string> GetRemediations(ScanResultDto scanResults)
        {
            return scanResults.ScanInformation.Workflow.Remediations.Where(remediation => remediation.IsEnabled)
                .Select(remediation => remediation.Type.Replace("Remediation", "")).ToList();
        }

        /// <summary>
        /// A null input gives a result with all five counts set to 0, so rows without SBOM data
        /// still show numbers.
        /// </summary>
        internal static VulnerabilityCountsRest MapToVulnerabilityCounts(VulnerabilityIssues? vulnerabilityIssues)
        {
            return new VulnerabilityCountsRest
            {
                Critical = vulnerabilityIssues?.Critical ?? 0,
                High = vulnerabilityIssues?.High ?? 0,
                Medium = vulnerabilityIssues?.Medium ?? 0,
                Low = vulnerabilityIssues?.Low ?? 0,
                Unknown = vulnerabilityIssues?.Unknown ?? 0
            };
        }

        /// <summary>
        /// Builds "{repository name}-{local timestamp}.pdf", with each invalid file-name character
        /// replaced by "_". When the scan is not found, or any exception is thrown (including
        /// cancellation), the error is logged and "scan-report-{timestamp}.pdf" is returned, so
        /// this method does not throw.
        /// </summary>
        public async Task<string> CreateReportFileName(string scanId, CancellationToken cancellationToken)
        {


            try
            {
                var scanResponse = await _mediator.Send(new GetScanOverviewQueryRequest { Id = scanId },
                    cancellationToken);

                var scanResults = scanResponse.ScanResults;
                if (scanResults == null)
                {
                    _logger.LogError("Scan results not found for scan with id: {_id}", scanId);
                    return $"scan-report-{DateTime.Now:yyyy_MM_dd HH_mm_ss}.pdf";
                }

                var repositoryName = scanResults.Repository.RepositoryName;

                // Replace invalid characters with underscores
                var safeFileName = string.Join("_", repositoryName.Split(Path.GetInvalidFileNameChars()));

                // Add timestamp to the file name
                var timestamp = DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss");

                // Combine to form the final file name
                return $"{safeFileName}-{timestamp}.pdf";
            }
            catch (Exception e)
            {
                _logger.LogError("Creating pdf report failed with error: {_message} for scan with id {_id}", e.Message, scanId);
                return $"scan-report-{DateTime.Now:yyyy_MM_dd HH_mm_ss}.pdf";
            }



        }
        /// <summary>
        /// Name for the all-scans report: the prefix is "scans-report-", against "scan-report-" in
        /// the single-scan fallback.
        /// </summary>
        public string CreateReportFileName()
        {
            return $"scans-report-{DateTime.Now:yyyy_MM_dd HH_mm_ss}.pdf";
        }
        /// <summary>
        /// Estimates the height of text wrapped to the rectangle's width; the other dimensions of
        /// the rectangle are not used. A throwaway one-page PdfDocument supplies an XGraphics for
        /// measuring. Each '\n' starts a new paragraph, words are added greedily until a line would
        /// exceed the width, and every finished line adds font.GetHeight(). Null or empty text
        /// returns 0; any other text returns at least one line height.
        /// </summary>
        public double MeasureTextHeight(string text, XFont font, XRect layoutRectangle)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            double totalHeight = 0;
            double lineHeight = font.GetHeight();

            using (PdfDocument document = new PdfDocument())
            {
                var page = document.AddPage();
                using (XGraphics grfx = XGraphics.FromPdfPage(page))
                {
                    // Process the text line by line to account for \n
                    var lines = text.Split('\n');
                    foreach (var line in lines)
                    {
                        // Splitting on a single space means runs of spaces produce empty words,
                        // and those are still measured as part of the line.
                        var words = line.Split(' ');
                        var currentLine = new StringBuilder();

                        foreach (var word in words)
                        {
                            string testLine = currentLine.Length == 0 ? word : $"{currentLine} {word}";
                            double width = grfx.MeasureString(testLine, font).Width;

                            // A word that is wider than the width on its own still takes only one
                            // line; it is never broken up.
                            if (width > layoutRectangle.Width)
                            {
                                // Line exceeds width, so move to the next line
                                totalHeight += lineHeight;
                                currentLine.Clear();
                                currentLine.Append(word);
                            }
                            else
                            {
                                // Setting Length to 0 empties the builder before the longer test
                                // line replaces it.
                                currentLine.Length = 0;
                                currentLine.Append(testLine);
                            }
                        }

                        // Add the last line of the current paragraph
                        if (currentLine.Length > 0)
                        {
                            totalHeight += lineHeight;
                        }
                    }
                }
            }

            // Math.Max ensures non-empty text always reserves at least one line.
            return Math.Max(totalHeight, lineHeight);
        }

        /// <summary>
        /// Looks up a stored file and builds the SBOM report for the scan that file belongs to, so
        /// the package list covers the whole scan while the summary shows the file's name. A
        /// missing file is logged and raises InvalidOperationException.
        /// </summary>
        public async Task<PdfSbomInformation> GetPdfSbomInformationByFileId(string fileId, string productAddress, CancellationToken cancellationToken)
        {

            var file = await _simpleFileRepository.GetById(fileId, cancellationToken);
            if (file == null)
            {
                _logger.LogError("File not found with id: {_id}", fileId);
                throw new InvalidOperationException($"File not found with id: {fileId}");
            }

            string? scannedFileName = ResolveScannedFileName(file);
            var pdfSbomInformation = await GetPdfSbomInformation(file.ScanId, productAddress, cancellationToken, scannedFileName);
            return pdfSbomInformation;
        }

        /// <summary>
        /// Prefers a Name that is not blank, then the last segment of Path (for example "a.zip"
        /// from "dir/a.zip"), and returns null when both are blank or null.
        /// </summary>
        internal static string? ResolveScannedFileName(jalridex.mdss.database.common.File file)
        {
            if (!string.IsNullOrWhiteSpace(file.Name))
            {
                return file.Name;
            }

            if (!string.IsNullOrWhiteSpace(file.Path))
            {
                return Path.GetFileName(file.Path);
            }

            return null;
        }

        /// <summary>
        /// Matches a comma, optional whitespace, "+", digits captured as "hidden", whitespace and
        /// "more" at the very end, such as ", +12 more".
        /// </summary>
        [GeneratedRegex(@",\s*\+(?<hidden>\d+)\s+more$", RegexOptions.Compiled)]
        private static partial Regex DirectFileOverviewSuffixRegex();
    }
}
