/*
 * Answers a query for a storage's real-time scans. It loads the storage's scan records, then asks
 * the mediator for each record's repository scan results, leaving out content and forced rescans.
 * The results are flattened, one scan summary per result is fetched from the file repository, and
 * the summaries are summed into totals for files, malware, secrets, blocked files, vulnerability
 * severities, packages and licenses. A storage with no scan records gets NotFound, and no further
 * calls are made.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using jalridex.mdss.core.infrastructure;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Dtos.RTP;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Mediator.Scans.GetScansByServiceAndRepo;

namespace Jalridex.Mddso.Api.Mediator.RTP.GetRealTimeScansForStorage
{
    public class GetRealTimeScansForStorageHandler : IRequestHandler<GetRealTimeScansForStorageQuery, GetRealTimeScansForStorageResponse>
    {
        private readonly IScanAdvancedRepository _scanAdvancedRepository;
        private readonly IMediator _mediator;
        private readonly IFileAdvancedRepository _fileRepository;
        public GetRealTimeScansForStorageHandler(IScanAdvancedRepository scanAdvancedRepository,
                                                    IMediator mediator,
                                                    IFileAdvancedRepository fileRepository)
        {
            _scanAdvancedRepository = scanAdvancedRepository;
            _mediator = mediator;
            _fileRepository = fileRepository;
        }

        public async Task<GetRealTimeScansForStorageResponse> Handle(GetRealTimeScansForStorageQuery request, CancellationToken cancellationToken)
        {
            var allScans = await _scanAdvancedRepository.GetRealTimeScansForStorage(request.StorageId, cancellationToken);

            if (allScans.Count == 0)
            {
                return new GetRealTimeScansForStorageResponse
                {
                    Result = HandlerResponse.ResultType.NotFound,
                    ResponseMessage = "Real-time scan not activated for this storage",
                };
            }

            // CreateGetScansByServiceAndRepoRequest throws for a record without a repository id.
            // Because Select is lazy, that throw happens while Task.WhenAll enumerates, and it
            // fails the whole query.
            var scanRequests = allScans.Select(s => _mediator.Send(CreateGetScansByServiceAndRepoRequest(s), cancellationToken));
            var allScansResposes = await Task.WhenAll(scanRequests);
            // All repositories' results are merged into one sequence, ordered by scan record and
            // then by each reply's own order.
            var allScanResult = allScansResposes.SelectMany(s => s.ScanResults);


            var response = new GetRealTimeScansForStorageResponse
            {
                Scans = allScans.Select(RealTimeScanDto.MapScan),
                Result = HandlerResponse.ResultType.Success
            };
            var aggregate = await AggregateScanInformation(allScanResult, cancellationToken);

            response.ScanInformation = aggregate;
            return response;
        }

        /// <summary>
        /// Fetches summaries concurrently; WhenAll keeps input order, so scanSummaries[i] belongs
        /// to scanResultDtos[i], which the indexed loop relies on.
        /// </summary>
        private async Task<RealTimeScanInformationDto> AggregateScanInformation(IEnumerable<ScanResultDto> results, CancellationToken cancellationToken)
        {
            // Materialized once so the summary requests and the indexed loop walk the same items
            // in the same order.
            var scanResultDtos = results as ScanResultDto[] ?? results.ToArray();
            var tasks = scanResultDtos.Select(r => _fileRepository.GetScanSummaryByScanId(r.ScanId, cancellationToken));
            var scanSummaries = await Task.WhenAll(tasks);

            // Keyed by license id so a license reported by several scans appears once;
            // ApplyLicenses keeps any id in at most one of the two maps.
            var allowedLicenseSet = new Dictionary<string, LicenseInfoDto>();
            var blockedLicenseSet = new Dictionary<string, LicenseInfoDto>();

            // Realtime scan information
            var scanInformation = new RealTimeScanInformationDto
            {
                VulnerabilityIssues = new()
                {
                    Critical = 0,
                    High = 0,
                    Medium = 0,
                    Low = 0,
                    Unknown = 0
                }
            };

            var totalPackages = 0;
            var totalVulnerablePackages = 0;

            for (var i = 0; i < scanResultDtos.Length; i++)
            {
                var scan = scanResultDtos[i].ScanInformation;
                var aggregate = scanSummaries[i];

                scanInformation.TotalFiles += aggregate.TotalFiles;
                // Malware and secret counts are added only when that scan had the check enabled,
                // while all other counts are always added. For example, MalwareFiles of 3 and 2,
                // where only the first scan has Malware true, gives Malware 3.
                if (scan.Malware)
                {
                    scanInformation.Malware += aggregate.MalwareFiles;
                }
                if (scan.Secret)
                {
                    scanInformation.Secret += aggregate.SecretFiles;
                }
                scanInformation.BlockedFiles += aggregate.BlockedFiles;
                scanInformation.VulnerabilityIssues.Critical += aggregate.Critical;
                scanInformation.VulnerabilityIssues.High += aggregate.High;
                scanInformation.VulnerabilityIssues.Medium += aggregate.Medium;
                scanInformation.VulnerabilityIssues.Low += aggregate.Low;
                scanInformation.VulnerabilityIssues.Unknown += aggregate.Unknown;
                totalPackages += aggregate.TotalPackages;
                totalVulnerablePackages += aggregate.VulnerablePackages;

                // Summaries are applied in order, so a later summary's verdict on a license
                // overrides an earlier one.
                ApplyLicenses(aggregate, allowedLicenseSet, blockedLicenseSet);
            }

            // BlockedLicensesCount is the number of distinct blocked ids left after all summaries
            // are merged.
            scanInformation.Licenses = new()
            {
                Allowed = allowedLicenseSet.Values,
                Blocked = blockedLicenseSet.Values,
                BlockedLicensesCount = blockedLicenseSet.Count
            };
            scanInformation.Package = new()
            {
                TotalPackages = totalPackages,
                VulnerablePackages = totalVulnerablePackages
            };

            return scanInformation;
        }

        /// <summary>
        /// Blocked licenses are applied after allowed ones, so an id in both lists of one summary
        /// ends up blocked. Across summaries the last mention wins: if A allows X and B blocks X, X
        /// is blocked, and reversing the order leaves X allowed. Null or empty ids are skipped.
        /// </summary>
        private static void ApplyLicenses(global::Mddso.Common.Data.Entities.ExtendedEntities.ScanSummary aggregate, 
                                              Dictionary<string, LicenseInfoDto> allowedLicenseSet, 
                                              Dictionary<string, LicenseInfoDto> blockedLicenseSet)
        {
            foreach (var license in aggregate.AllowedLicenses)
            {
                if (string.IsNullOrEmpty(license.Id))
                {
                    continue;
                }
                blockedLicenseSet.Remove(license.Id);
                allowedLicenseSet[license.Id] = LicenseInfoDto.FromModel(license);
            }

            foreach (var license in aggregate.BlockedLicenses)
            {
                if (string.IsNullOrEmpty(license.Id))
                {
                    continue;
                }
                allowedLicenseSet.Remove(license.Id);
                blockedLicenseSet[license.Id] = LicenseInfoDto.FromModel(license);
            }
        }
        /// <summary>
        /// Rescan types excluded from every per-repository results request.
        /// </summary>
        private static readonly ScanType[] IgnoredScanTypes = [ScanType.SCAN_TYPE_CONTENT_RESCAN, ScanType.SCAN_TYPE_FORCE_RESCAN];

        /// <summary>
        /// Throws a plain Exception when the record has no extended properties or no repository id.
        /// The record's storage id is passed as ServiceId.
        /// </summary>
        private static GetScansByServiceAndRepoRequest CreateGetScansByServiceAndRepoRequest(global::Mddso.Common.Data.Composites.ScanCompositeBase.ScanComposite scan)
        {
            if (scan.ScanExtProps?.RepositoryId == null)
            {
                var message = "Could not create GetScansByServiceAndRepoRequest, ";
                message += $"missing repositoryId from ScanId : {scan.Id}.";
                throw new Exception(message);
            }
            return new GetScansByServiceAndRepoRequest
            {
                IgnoredScanTypes = IgnoredScanTypes,
                RepositoryId = scan.ScanExtProps.RepositoryId,
                ServiceId = scan.StorageId
            };
        }
    }
}
