/*
 * Ingests the packages found in a scan's SBOM reports and records per-scan package statistics.
 * Handle picks one of two sources. If the request lists files, each is resolved to an archive
 * record, and its core result and extracted files are processed concurrently, up to eight files at
 * a time. Otherwise SBOM info is streamed for the scan and processed one item at a time. Every
 * report is flattened into packages with their step hashes, and each package is mapped, upserted
 * through CreatePackageCommand and tallied into a shared PackageProcessingContext. When all
 * sources finish, the distinct package ids, vulnerable ids and licenses feed
 * UpdatePackageStatisticsCommand.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Mediator.Statistics;
using MediatR;
using static Mddso.Common.Data.Composites.ScanCompositeBase;
using Mddso.Common.Data.Entities;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Data.Repositories;
using Mddso.Common.Helpers.Packages;
using Mddso.Common.Models;
using Mddso.Common.Helpers.Files;
using Jalridex.Mddso.Api.Mediator.Packages.CreatePackage;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Mediator.Packages.ProcessPackages;

public class ProcessPackagesCommandHandler : IRequestHandler<ProcessPackagesCommandRequest, ProcessPackagesCommandResponse>
{
    private readonly IFileAdvancedRepository _fileRepository;
    private readonly IFileHelper _fileHelper;
    private readonly IMediator _mediator;
    private readonly ILogger<ProcessPackagesCommandHandler> _logger;

    private const int MaxConcurrentFileProcessors = 8;
    /// <summary>
    /// The semaphore is static, so the limit of eight is shared by every handler instance and every
    /// concurrent request in the process, not set per call.
    /// </summary>
    private static readonly SemaphoreSlim FileProcessorThrottle = new(MaxConcurrentFileProcessors, MaxConcurrentFileProcessors);

    public ProcessPackagesCommandHandler(
        IFileAdvancedRepository fileRepository,
        IFileHelper fileHelper,
        IMediator mediator,
        ILogger<ProcessPackagesCommandHandler> logger)
    {
        _fileRepository = fileRepository;
        _fileHelper = fileHelper;
        _mediator = mediator;
        _logger = logger;
    }

    public async Task<ProcessPackagesCommandResponse> Handle(ProcessPackagesCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked once here before any work. After that, the token flows into the
        // repository, streaming, semaphore and mediator calls.
        cancellationToken.ThrowIfCancellationRequested();
        var scan = request.Scan;
        _logger.LogInformation("Processing packages for Scan ID: {ScanId}", scan.Id);

        var context = new PackageProcessingContext();

        // A non-null Files, even an empty one, selects the provided-files path and skips
        // streaming. Only a null Files falls back to the scan's stored SBOM info.
        var hasFiles = request.Files != null
            ? await ProcessProvidedFiles(request.Files, context, scan, cancellationToken)
            : await ProcessScanSbomInfos(scan, context, cancellationToken);

        // When no source yields anything, no statistics are sent; an empty Files list, for
        // example, ends here with Error.
        if (!hasFiles)
        {
            return CreateErrorResponse("No files found.");
        }

        // Counts come from deduplicated sets, so three reports that all list the same package id
        // give TotalPackages 1. Packages whose upsert failed are still counted, because their ids
        // are added before the upsert.
        await _mediator.Send(new UpdatePackageStatisticsCommand
        {
            ScanId = scan.Id,
            TotalPackages = context.ProcessedPackageIds.Count,
            PackagesWithVulnerabilities = context.VulnerablePackageIds.Count,
            AllowedLicenses = context.AllowedLicenseSet.Values.ToList(),
            BlockedLicenses = context.BlockedLicenseSet.Values.ToList(),
        }, cancellationToken);

        _logger.LogInformation("Finished processing packages for Scan ID: {ScanId}", scan.Id);

        return new ProcessPackagesCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseMessage = "Package processing complete."
        };
    }

    private async Task<bool> ProcessProvidedFiles(
        IEnumerable<FileWithScanResult> requestFiles,
        PackageProcessingContext context,
        ScanComposite scan,
        CancellationToken cancellationToken)
    {
        // Ids with no archive record are dropped silently, so this path fails only when none of
        // them resolve.
        var files = await ConvertToFilesWithArchive(requestFiles, cancellationToken);
        if (files.Count == 0) return false;
        await ProcessFiles(files, context, scan, cancellationToken);
        return true;
    }

    private async Task<bool> ProcessScanSbomInfos(
        ScanComposite scan,
        PackageProcessingContext context,
        CancellationToken cancellationToken)
    {
        var anyFiles = false;
        await foreach (var sbomInfo in _fileHelper.StreamSbomInfo(scan.Id, cancellationToken))
        {
            // Any streamed item sets this, even a null one or one with no usable report. Such a
            // scan still counts as having files and gets statistics, possibly all zero.
            anyFiles = true;
            if (sbomInfo?.OverviewReport is { } report && (report.Packages != null || report.Steps != null))
                await ProcessReportPackages(report, context, scan, cancellationToken);
        }

        if (!anyFiles)
        {
            _logger.LogWarning("No files found for Scan {ScanId}", scan.Id);
        }
        return anyFiles;
    }

    private async Task<List<ArchiveFileWithScanResult>> ConvertToFilesWithArchive(
        IEnumerable<FileWithScanResult> files,
        CancellationToken cancellationToken)
    {
        var result = new List<ArchiveFileWithScanResult>();
        // Lookups run one after another and finish before any processing starts.
        foreach (var file in files)
        {
            if (await _fileRepository.GetArchiveFileWithScanResultById(file.Id, cancellationToken) is { } archiveFile)
            {
                result.Add(archiveFile);
            }
        }
        return result;
    }

    private async Task ProcessFiles(
        List<ArchiveFileWithScanResult> files,
        PackageProcessingContext context,
        ScanComposite scan,
        CancellationToken cancellationToken)
    {
        // Select starts every file's lambda at once. The semaphore, not the list size, bounds how
        // many do their work, while the rest wait in WaitAsync.
        var tasks = files.Select(async file =>
        {
            // WaitAsync sits outside the try, so a cancelled wait throws before a slot is acquired
            // and never reaches Release. Inside the try, it would release a slot that was never
            // held.
            await FileProcessorThrottle.WaitAsync(cancellationToken);
            try
            {
                // A missing CoreResult is replaced by a new empty result so the extracted files
                // are still processed; ProcessFilePackages skips it if it carries no SbomInfo.
                await ProcessFilePackages(file.CoreResult ?? new CoreScanResultRest(), context, scan, cancellationToken);
                if (file.ExtractedFiles != null)
                {
                    foreach (var extractedFile in file.ExtractedFiles)
                    {
                        // An archive's extracted files run one after another within that archive's
                        // single slot.
                        await ProcessFilePackages(extractedFile.CoreResult, context, scan, cancellationToken);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, cancellation included, is logged and swallowed per file. The other
                // files continue, and Handle still reports Success.
                _logger.LogError(
                    ex, "Failed to process packages for scan {ScanId}, file {FileId}",
                    scan.Id, file.Id);
            }
            finally
            {
                FileProcessorThrottle.Release();
            }
        });

        await Task.WhenAll(tasks);
    }

    private async Task ProcessFilePackages(
        CoreScanResultRest coreResult,
        PackageProcessingContext context,
        ScanComposite scan,
        CancellationToken cancellationToken)
    {
        // Three guards return quietly at debug level: no SbomInfo, no OverviewReport, or a report
        // with neither Packages nor Steps. The streaming path applies the last two checks inline.
        var sbomInfo = coreResult.SbomInfo;
        if (sbomInfo == null)
        {
            _logger.LogDebug(
                "No SbomInfo on core result for scan {ScanId}; nothing to ingest from this file.",
                scan.Id);
            return;
        }

        var report = sbomInfo.OverviewReport;
        if (report == null)
        {
            _logger.LogDebug(
                "SbomInfo present but OverviewReport is null for scan {ScanId}; nothing to ingest from this file.",
                scan.Id);
            return;
        }

        if (report.Packages == null && report.Steps == null)
        {
            _logger.LogDebug(
                "OverviewReport for scan {ScanId} has neither Packages nor Steps; nothing to ingest from this file.",
                scan.Id);
            return;
        }

        await ProcessReportPackages(report, context, scan, cancellationToken);
    }

    private async Task ProcessReportPackages(
        OverviewReport? overviewReport,
        PackageProcessingContext context,
        ScanComposite scan,
        CancellationToken cancellationToken)
    {
        // Entries are handled one at a time, so concurrency exists only across files, never within
        // one report.
        var packagesWithSteps = PackageHelper.ExtractAllPackagesWithSteps(overviewReport);

        foreach (var packageWithStep in packagesWithSteps)
        {
            var package = await ProcessSinglePackage(packageWithStep, context, scan, cancellationToken);
            // Licenses are keyed by Id, and TryAdd keeps the first one seen, so a license listed
            // by many packages appears once. Nothing stops one Id from landing in both the allowed
            // and blocked sets.
            if (package?.Licenses != null)
            {
                package.Licenses.Allowed?.ForEach(lic => context.AllowedLicenseSet.TryAdd(lic.Id, lic));
                package.Licenses.Blocked?.ForEach(lic => context.BlockedLicenseSet.TryAdd(lic.Id, lic));
            }
            // A package counts as vulnerable only when its Vulnerabilities list has at least one
            // entry; null or empty lists do not count.
            if (package?.Vulnerabilities?.Count > 0)
                context.VulnerablePackageIds.TryAdd(package.Id, 0);
        }
    }

    private async Task<Package?> ProcessSinglePackage(
        PackageHelper.PackageWithStep packageWithStep,
        PackageProcessingContext context,
        ScanComposite scan,
        CancellationToken cancellationToken)
    {
        Package? newPackage;
        try
        {
            // Two skip cases come back differently: an ArgumentException, logged as an unsupported
            // type, and a null return, logged as missing fields.
            newPackage = PackageHelper.MapToPackage(
                packageWithStep.Package,
                scan,
                stepSha256: packageWithStep.StepSha256);
        }
        catch (ArgumentException ex)
        {
            _logger.LogWarning(ex, "Skipping unsupported package type for scan {ScanId}", scan.Id);
            return null;
        }

        if (newPackage == null)
        {
            _logger.LogWarning("Skipping package with missing required fields (Name, Version, or Ecosystem) for scan {ScanId}", scan.Id);
            return null;
        }

        context.ProcessedPackageIds.TryAdd(newPackage.Id, 0);

        var upsertResponse = await _mediator.Send(new CreatePackageCommandRequest { Package = newPackage }, cancellationToken);
        // A failed upsert is only logged. The package is still returned, so its licenses and
        // vulnerabilities still reach the statistics.
        if (upsertResponse.Result != HandlerResponse.ResultType.Success)
        {
            _logger.LogError(
                "Failed to upsert package {PackageId} for scan {ScanId}: {Message}",
                newPackage.Id, scan.Id, upsertResponse.ResponseMessage);
        }
        else
        {
            _logger.LogDebug("Upserted package {PackageId} for scan {ScanId}", newPackage.Id, scan.Id);
        }

        return newPackage;
    }

    private ProcessPackagesCommandResponse CreateErrorResponse(string message)
    {
        // Logs at error level before returning an Error result with the same message.
        _logger.LogError("ProcessPackagesCommand encountered an error: {ErrorMessage}", message);
        return new ProcessPackagesCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = message
        };
    }

    /// <summary>
    /// Shared by every concurrent file task of one Handle call, hence the concurrent dictionaries.
    /// The byte values are placeholders, so the keys act as sets. A new context is created per
    /// call, so nothing carries over between scans.
    /// </summary>
    private sealed class PackageProcessingContext
    {
        public ConcurrentDictionary<string, byte> ProcessedPackageIds { get; } = new();
        public ConcurrentDictionary<string, byte> VulnerablePackageIds { get; } = new();
        public ConcurrentDictionary<string, LicenseInfo> BlockedLicenseSet { get; } = new();
        public ConcurrentDictionary<string, LicenseInfo> AllowedLicenseSet { get; } = new();
    }
}

public class ProcessPackagesCommandRequest : IRequest<ProcessPackagesCommandResponse>
{
    public required ScanComposite Scan { get; init; }
    /// <summary>
    /// A null value means the scan's stored SBOM info is streamed instead.
    /// </summary>
    public IEnumerable<FileWithScanResult>? Files { get; init; }
}

public class ProcessPackagesCommandResponse : HandlerResponse;
