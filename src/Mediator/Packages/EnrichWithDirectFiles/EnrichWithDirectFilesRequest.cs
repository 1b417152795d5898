/*
 * Moves files from the "DefaultStorage" connection out of each package's repository list and into
 * its DirectFiles. Scan ids are gathered from all packages, and each distinct scan is fetched once
 * through GetFilesByScanIdQuery, with the fetches running concurrently. The PackageDto objects and
 * their Repositories lists are changed in place. The response returns the same list that came in.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Packages;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Mediator.Scans.GetFiles;

namespace Jalridex.Mddso.Api.Mediator.Packages.EnrichWithDirectFiles
{
    public class EnrichWithDirectFilesRequest : IRequest<EnrichWithDirectFilesResponse>
    {
        public required List<PackageDto> Packages { get; init; }
    }

    public class EnrichWithDirectFilesResponse : HandlerResponse
    {
        public List<PackageDto>? EnrichedPackages { get; init; }
    }

    public class EnrichWithDirectFilesRequestHandler(
        IMediator mediator,
        ILogger<EnrichWithDirectFilesRequestHandler> logger
    ) : IRequestHandler<EnrichWithDirectFilesRequest, EnrichWithDirectFilesResponse>
    {
        private readonly IMediator _mediator = mediator;
        private readonly ILogger<EnrichWithDirectFilesRequestHandler> _logger = logger;

        public async Task<EnrichWithDirectFilesResponse> Handle(EnrichWithDirectFilesRequest request, CancellationToken cancellationToken)
        {
            // This is the caller's list reference, not a copy, so every change below is visible to
            // the caller.
            var enrichedPackages = request.Packages;

            if (enrichedPackages.Count == 0)
            {
                _logger.LogInformation("No packages provided for direct file enrichment. Returning empty result.");
                return new EnrichWithDirectFilesResponse
                {
                    EnrichedPackages = enrichedPackages,
                    Result = HandlerResponse.ResultType.Success
                };
            }

            // Distinct means a scan shared by several packages or entries is fetched only once,
            // which also keeps the dictionary keys below unique.
            var directFileScans = enrichedPackages
                .Where(p => p.Repositories != null)
                .SelectMany(p => p.Repositories!)
                .Where(r => r.Connection == "DefaultStorage")
                .SelectMany(r => r.ScanIds)
                .Distinct()
                .ToList();

            if (directFileScans.Count == 0)
            {
                _logger.LogInformation("No direct file scans found across {PackageCount} packages.", enrichedPackages.Count);
                return new EnrichWithDirectFilesResponse
                {
                    EnrichedPackages = enrichedPackages,
                    Result = HandlerResponse.ResultType.Success
                };
            }

            _logger.LogInformation("Fetching files for {ScanCount} direct file scan(s).", directFileScans.Count);

            // Only an Error result is replaced by an empty file list. Any other result type uses
            // its Files as returned.
            var tasks = directFileScans.Select(async scanId =>
            {
                var result = await _mediator.Send(
                    new GetFilesByScanIdQuery { ScanId = scanId, IncludeArchives = false, IncludePackages = false },
                    cancellationToken);

                if (result.Result == HandlerResponse.ResultType.Error)
                {
                    _logger.LogWarning("Failed to retrieve files for scan '{ScanId}': {Message}", scanId, result.ResponseMessage);
                    return (scanId, new List<FileDto>());
                }

                return (scanId, result.Files.ToList());
            });

            // Waits for every scan fetch. An exception from any one of them propagates out of the
            // handler.
            var results = await Task.WhenAll(tasks);
            var filesByScanId = results.ToDictionary(x => x.scanId, x => x.Item2);

            foreach (var package in enrichedPackages)
            {
                // Packages with null Repositories keep whatever DirectFiles they already had.
                // Every other package gets a fresh, possibly empty, DirectFiles list.
                if (package.Repositories == null) continue;

                package.DirectFiles = new List<DirectFilePackageDto>();
                // The snapshot is needed because Remove changes the list being filtered, and
                // enumerating it directly would throw InvalidOperationException.
                foreach (var r in package.Repositories.Where(r => r.Connection == "DefaultStorage").ToList())
                {
                    package.Repositories.Remove(r);
                    r.ScanIds.ForEach(scanId =>
                    {
                        // For example, an entry with scans s1 (two files) and s2 (failed, so
                        // empty) adds two DirectFiles and is removed from Repositories.
                        if (filesByScanId.TryGetValue(scanId, out List<FileDto>? value))
                            package.DirectFiles.AddRange(value.Select(f => new DirectFilePackageDto { FileName = f.FileName, Scanned = f.StartTime, ScanResultId = f.ScanResultId }));
                    });
                }
            }

            _logger.LogInformation("Direct file enrichment complete. Enriched {PackageCount} package(s) with files from {ScanCount} scan(s).", enrichedPackages.Count, directFileScans.Count);
            return new EnrichWithDirectFilesResponse
            {
                EnrichedPackages = enrichedPackages,
                Result = HandlerResponse.ResultType.Success
            };
        }
    }
}
