/*
 * Converts three kinds of stored file records into the API's FileDto: a precomputed aggregate
 * projection, a file with its core scan result, and an archive file together with its extracted
 * files. The projection path fills the DTO directly from values already stored on it. The two
 * scan-result paths gather CVEs, licenses and optional packages from the core result and pass them
 * to the shared BuildFileDto. All three paths use the same helpers for processing state, archive
 * progress and scan status. Those helpers read optional caller-supplied lookups keyed by file id,
 * so results depend on what the caller passes in.
 */
using LinqKit;
using Mddso.Common.Data.Entities.ExtendedEntities;
using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Dtos.Scan;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.core.infrastructure;
using LicensesDto = Jalridex.Mddso.Api.Dtos.Packages.LicensesDto;

namespace Jalridex.Mddso.Api.Extensions;

public static class FileExtensions
{
    /// <summary>
    /// The projection already carries its CVEs, licenses and flags, so no core scan result is read.
    /// A missing ScanResultId becomes an empty string, a missing StartTime becomes the Unix epoch,
    /// and Packages is always null on this path.
    /// </summary>
    public static FileDto ToFileDto(
        this FileAggregateProjection file,
        IReadOnlySet<string>? archivePendingFileIds = null,
        IReadOnlyDictionary<string, ArchivePendingDto>? archivePendingProgress = null)
    {
        var cves          = file.Vulnerabilities.Select(CveDto.FromCve).ToList();
        var dependencyCves = file.DependencyVulnerabilities.Select(CveDto.FromCve).ToList();

        var allowed = file.AllowedLicenses;
        var blocked = file.BlockedLicenses;
        // A null lookup or an id that is absent from it gives progress with null processed and
        // total counts.
        var archiveProgress = ResolveArchiveProgress(file.Id, archivePendingProgress);

        var result = new FileDto
        {
            Id = file.Id,
            ScanResultId = file.ScanResultId ?? string.Empty,
            FileName = file.Name,
            FilePath = file.Path,
            Cves = cves,
            HasSecrets  = file.HasSecrets,
            IsMalware   = file.IsMalware,
            VulnerabilityIssues = cves.GetVulnerabilityCounts(),
            DependencyVulnerabilityIssues = dependencyCves.GetVulnerabilityCounts(),
            Vulnerable  = file.IsVulnerable,
            ProcessingState = ResolveDtoProcessingState(file.ProcessingState, file.Id, archivePendingFileIds),
            ScanStatus  = file.StartTime.ResolveScanStatus(file.ProcessingState),
            Blocked     = file.IsBlocked,
            Licenses    = new LicensesDto
            {
                Allowed = allowed.Select(LicenseInfoDto.FromModel),
                Blocked = blocked.Select(LicenseInfoDto.FromModel)
            },
            Hash = file.Hash,
            Size = file.Size,
            IsArchive = file.IsArchive,
            ArchiveFilesProcessed = archiveProgress.Processed,
            ArchiveFilesTotal = archiveProgress.Total,
            Steps = file.Steps?.Select(StepDto.FromSbomStep).ToList(),
            StartTime = file.StartTime ?? DateTime.UnixEpoch,
            Packages = null,
        };
        return result;
    }

    /// <summary>
    /// Unlike the archive path, this path throws InvalidOperationException when ScanResultId is
    /// null. When CoreResult is null the CVE lists are empty and licenses is null, so BuildFileDto
    /// reports empty license lists and false flags.
    /// </summary>
    public static FileDto ToFileDto(
        this FileWithScanResult file,
        IReadOnlySet<string>? archivePendingFileIds = null,
        IReadOnlyDictionary<string, ArchivePendingDto>? archivePendingProgress = null)    {
        var licenses = file.CoreResult?.GetLicenses();
        var cves = file.CoreResult?.GetCVEs().Select(CveDto.FromCve).ToList()
                   ?? new List<CveDto>();

        var dependencyCves = file.CoreResult?.GetDependencyCVEs().Select(CveDto.FromCve).ToList()
                             ?? new List<CveDto>();

        var scanResultId = file.ScanResultId
            ?? throw new InvalidOperationException($"File with id {file.Id} not processed!");

        return file.BuildFileDto(scanResultId, cves, dependencyCves, licenses, file.CoreResult,
            null, archivePendingFileIds, archivePendingProgress);
    }

    /// <summary>
    /// Folds every extracted file's result into the archive's own result. CVEs are deduplicated
    /// through hash sets, licenses are merged by Id, and packages are collected only when
    /// includePackages is true; otherwise Packages stays null.
    /// </summary>
    public static FileDto ToFileDtoWithArchive(
        this ArchiveFileWithScanResult file,
        bool includePackages = false,
        IReadOnlySet<string>? archivePendingFileIds = null,
        IReadOnlyDictionary<string, ArchivePendingDto>? archivePendingProgress = null)        
    {
        var licenses = file.CoreResult?.GetLicenses();
        // Hash sets make a CVE reported by several extracted files appear once, which depends on
        // how CveDto defines equality.
        var cves  = (file.CoreResult?.GetCVEs().Select(CveDto.FromCve) ?? []).ToHashSet();
        var dependencyCves = (file.CoreResult?.GetDependencyCVEs().Select(CveDto.FromCve) ?? []).ToHashSet();

        var packages = includePackages
            ? file.CoreResult?.GetPackages().Select(PackageDto.FromSourceCodePackage).ToList()
                ?? new List<SourceCodePackageDto>()
            : null;

        // Nothing is merged when ExtractedFiles is null; each extracted file's CoreResult is
        // dereferenced directly.
        file.ExtractedFiles?.ForEach(archivedFile =>
        {
            var archivedLicense = archivedFile.CoreResult.GetLicenses();

            cves.UnionWith(archivedFile.CoreResult.GetCVEs().Select(CveDto.FromCve));
            dependencyCves.UnionWith(archivedFile.CoreResult.GetDependencyCVEs().Select(CveDto.FromCve));

            // Child licenses merge only when the archive's own result produced a Licenses object,
            // and a null parent Allowed or Blocked list stays null. DistinctBy keeps the first
            // entry per Id, so parent [id 1] plus child [id 1, id 2] gives the parent's id 1
            // followed by id 2.
            if (licenses != null)
            {
                licenses.Allowed = licenses.Allowed?.Concat(archivedLicense.Allowed ?? [])?
                    .DistinctBy(l => l.Id).ToList();
                licenses.Blocked = licenses.Blocked?.Concat(archivedLicense.Blocked ?? [])?
                    .DistinctBy(l => l.Id).ToList();
            }

            if (includePackages)
            {
                // When includePackages is true, packages is never null, because a missing core
                // result falls back to an empty list.
                packages?.AddRange(archivedFile.CoreResult.GetPackages().Select(PackageDto.FromSourceCodePackage));
            }
        });

        // A missing ScanResultId becomes an empty string here instead of throwing as the
        // non-archive overload does.
        return file.BuildFileDto(file.ScanResultId ?? string.Empty,
            [.. cves], [.. dependencyCves], licenses, file.CoreResult, packages,
            archivePendingFileIds, archivePendingProgress);
    }
    
    /// <summary>
    /// Shared builder for both scan-result paths. Secrets, malware, vulnerable and blocked flags
    /// come from coreResult and fall back to false when it is null. A null Size becomes 0 and a
    /// null IsArchive becomes false. Steps stay null if any link from SbomInfo down to Steps is
    /// null.
    /// </summary>
    private static FileDto BuildFileDto(this FileBase file, string scanResultId, List<CveDto> cves,
        List<CveDto> dependencyCves, Licenses? licenses, CoreScanResultRest? coreResult,
        List<SourceCodePackageDto>? packages,
        IReadOnlySet<string>? archivePendingFileIds,
        IReadOnlyDictionary<string, ArchivePendingDto>? archivePendingProgress = null)
    {
        var archiveProgress = ResolveArchiveProgress(file.Id, archivePendingProgress);
        var result = new FileDto
        {
            Id = file.Id,
            ScanResultId = scanResultId,
            FileName = file.Name,
            Cves = cves,
            FilePath = file.Path,
            HasSecrets = coreResult?.HasSecrets() ?? false,
            IsMalware = coreResult?.IsMalware() ?? false,
            VulnerabilityIssues = cves.GetVulnerabilityCounts(),
            DependencyVulnerabilityIssues = dependencyCves.GetVulnerabilityCounts(),
            Vulnerable = coreResult?.IsVulnerable() ?? false,
            ProcessingState = ResolveDtoProcessingState(file.ProcessingState, file.Id, archivePendingFileIds),
            ScanStatus = file.StartTime.ResolveScanStatus(file.ProcessingState),
            Blocked = coreResult?.IsBlocked() ?? false,
            Licenses = new LicensesDto
            {
                Allowed = licenses?.Allowed?.Select(LicenseInfoDto.FromModel) ?? [],
                Blocked = licenses?.Blocked?.Select(LicenseInfoDto.FromModel) ?? []
            },
            Hash = file.Hash,
            Size = file.Size ?? 0,
            IsArchive = file.IsArchive ?? false,
            ArchiveFilesProcessed = archiveProgress.Processed,
            ArchiveFilesTotal = archiveProgress.Total,
            Steps = coreResult?.SbomInfo?.OverviewReport?.Steps?.Select(StepDto.FromSbomStep).ToList(),
            StartTime = file.StartTime ?? DateTime.UnixEpoch,
            Packages = packages,
        };

        return result;
    }

    /// <summary>
    /// Resolves derived scan status from raw processing state and scan timestamps.
    /// Returns Skipped when StartTime is DateTime.MaxValue (file was indexed but not scanned).
    /// Returns Scanning when Processing. Returns Canceled when Stopped.
    /// Returns Failed on Error (including threats). Returns Scanned on Success.
    /// </summary>
    private static ScanStatusDto ResolveScanStatus(this DateTime? startTime, ProcessingState processingState) =>
        startTime == DateTime.MaxValue ? ScanStatusDto.Skipped : processingState switch
        {
            ProcessingState.Stopped => ScanStatusDto.Canceled,
            ProcessingState.Error or ProcessingState.Threat => ScanStatusDto.Failed,
            ProcessingState.Processing => ScanStatusDto.Scanning,
            _ => ScanStatusDto.Scanned,
        };

    /// <summary>
    /// A Success file whose id is in archivePendingFileIds is reported as Processing; every other
    /// state, and any call with a null set, passes through unchanged. ScanStatus is still computed
    /// from the raw state, so such a file can show Processing alongside Scanned.
    /// </summary>
    private static ProcessingState ResolveDtoProcessingState(
        ProcessingState rawState,
        string fileId,
        IReadOnlySet<string>? archivePendingFileIds)
    {
        if (rawState == ProcessingState.Success && archivePendingFileIds is not null && archivePendingFileIds.Contains(fileId))
        {
            return ProcessingState.Processing;
        }

        return rawState;
    }

    /// <summary>
    /// Returns the caller's stored progress for the id, or an entry with both counts null.
    /// </summary>
    private static ArchivePendingDto ResolveArchiveProgress(
        string fileId,
        IReadOnlyDictionary<string, ArchivePendingDto>? archivePendingProgress) =>
        archivePendingProgress is not null && archivePendingProgress.TryGetValue(fileId, out var progress)
            ? progress
            : new ArchivePendingDto(null, null);
}
