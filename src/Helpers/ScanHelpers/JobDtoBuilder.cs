/*
 * Turns stored schedule and scan records into JobDto responses. A scheduled job takes its storage
 * and repository fields from the schedule's JSON extra properties and gets a fixed not-started
 * status. A running or finished scan takes the same fields from ScanExtProps and adds counts from
 * its statistics. BuildJobListItem and BuildJobDetail share the private builders and differ only
 * through includeDetail, which adds Organization, workflow remediations and errors for the detail
 * view. Missing statistics become zero counts and empty lists.
 */
using System.Text.Json;
using Mddso.Common.Constants;
using Mddso.Common.Data.Composites;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

internal static class JobDtoBuilder
{
  public static JobDto BuildScheduledJobDetail(ScheduledScanDto schedule)
  {
    // AdditionalProperties là JSON string chứa ScheduleExtProps
    var ext = ParseExtProps(schedule.AdditionalProperties);

    // When ParseExtProps returns null, every ext-derived field becomes null and RepositoryId
    // becomes an empty string, so a schedule with absent or bad JSON still yields a DTO; unlike
    // scans, Organization and VendorType are always taken from ext here.
    return new JobDto
    {
      JobId = schedule.Id,
      Name = schedule.Name,
      Priority = schedule.Priority,
      TriggerType = JobTriggerType.Scheduled,
      Storage = new JobStorageDto
      {
        StorageId = schedule.StorageId,
        StorageName = ext?.ServiceName,
        VendorType = ext?.VendorType,
        ProtocolType = ext?.ProtocolType,    // Port
        Connection = ext?.Connection,        // Host
        PackageType = ext?.PackageType,
        Organization = ext?.Organization
      },
      Repository = new JobRepositoryDto
      {
        RepositoryId = ext?.RepositoryId ?? string.Empty,
        RepositoryName = ext?.RepositoryName,
        RepositoryType = ext?.RepositoryType,
        RepositoryUrl = null,
        RepositoryReference = ext?.RepositoryReference,
        RepositoryMetadata = ext?.Organization ?? ext?.Connection
      },
      ScanInformation = null, // Không có khi lập lịch
      ScanStatus = new JobScanStatusDto
      {
        // Chưa bắt đầu -> mặc định NotStarted
        ScanningState = ScanningState.NotStarted,
        DiscoveryState = DiscoveryState.NotStarted,
        ScanProgress = null,
        UploadProgress = null
      },
      Metadata = null
    };
  }

  /// <summary>
  /// Returns null for null, empty or whitespace input, for the JSON literal null, and for text the
  /// serializer rejects with a JsonException, so callers treat bad data like absent data; other
  /// exception types are not caught.
  /// </summary>
  private static ScanScheduleCompositeBase.ScanScheduleExtProps? ParseExtProps(string? json)
  {
    if (string.IsNullOrWhiteSpace(json))
    {
      return null;
    }

    try
    {
      return JsonSerializer.Deserialize<ScanScheduleCompositeBase.ScanScheduleExtProps>(json);
    }
    catch (JsonException)
    {
      return null;
    }
  }

  // List Item (GET api/jobs)
  public static JobDto BuildJobListItem(ScanCompositeBase.ScanCompositeWithStatistics scan, Workflow? workflow)
  {
    return new JobDto
    {
      JobId = scan.Id,
      Name = ResolveName(scan),
      Priority = scan.Priority,
      TriggerType = ScanFilterBuilder.MapScanType(scan.ScanType, scan.ScanExtProps?.ProtocolType),
      Storage = BuildStorage(scan, includeDetail: false),
      Repository = BuildRepository(scan),
      ScanInformation = BuildScanInformation(scan, workflow, includeDetail: false),
      ScanStatus = BuildScanStatus(scan),
      Metadata = scan.ScanExtProps?.Metadata
    };
  }

  // Detail (GET api/jobs/{id}) include error list & full workflow
  public static JobDto BuildJobDetail(ScanCompositeBase.ScanCompositeWithStatistics scan, Workflow? workflow)
  {
    return new JobDto
    {
      JobId = scan.Id,
      Name = ResolveName(scan),
      Priority = scan.Priority,
      TriggerType = ScanFilterBuilder.MapScanType(scan.ScanType, scan.ScanExtProps?.ProtocolType),

      // Include trường Organization cho Repository/Storage detail
      Storage = BuildStorage(scan, includeDetail: true),
      Repository = BuildRepository(scan),

      // Include Errors + FeatureNotSupported trong detail
      ScanInformation = BuildScanInformation(scan, workflow, includeDetail: true),

      ScanStatus = BuildScanStatus(scan),
      Metadata = scan.ScanExtProps?.Metadata
    };
  }

  /// <summary>
  /// Direct-file scans are handed to ResolveDirectFileName; for any other type a non-blank Name is
  /// used as it is, and otherwise the mapped trigger type is joined with the start date in
  /// yyyy-MM-dd form.
  /// </summary>
  private static string? ResolveName(ScanCompositeBase.ScanCompositeWithStatistics scan)
  {
    var trigger = ScanFilterBuilder.MapScanType(scan.ScanType, scan.ScanExtProps?.ProtocolType);
    if (trigger == JobTriggerType.DirectFile)
    {
      return ResolveDirectFileName(scan);
    }
    if (!string.IsNullOrWhiteSpace(scan.Name))
    {
      return scan.Name;
    }

    var type = ScanFilterBuilder.MapScanType(scan.ScanType, scan.ScanExtProps?.ProtocolType);
    return $"{type} - {scan.StartTime:yyyy-MM-dd}";
  }

  private static string? ResolveDirectFileName(ScanCompositeBase.ScanCompositeWithStatistics scan)
  {
    if (!string.IsNullOrWhiteSpace(scan.Name))
    {
      return scan.Name;
    }

    // A null DirectFileCount counts as zero, so a nameless scan with no count shows "Analyze - 0
    // files"; a single file with a known name uses that name, while a single file without one
    // gives "Analyze - 1 files".
    var count = scan.DirectFileCount ?? 0;
    if (count == 1 && !string.IsNullOrWhiteSpace(scan.DirectFileSingleName))
    {
      // Không có schedule (API scan) -> lấy tên file thật từ job resources
      return scan.DirectFileSingleName;
    }

    return $"Analyze - {count} files";
  }

  /// <summary>
  /// Unlike the scheduled path, VendorType is always null here and Organization is filled only when
  /// includeDetail is true.
  /// </summary>
  private static JobStorageDto BuildStorage(ScanCompositeBase.ScanComposite scan, bool includeDetail) => new()
  {
    StorageId = scan.StorageId,
    StorageName = scan.ScanExtProps?.ServiceName,
    VendorType = null, // Không có trong ScanExtProps, để null theo contract
    ProtocolType = scan.ScanExtProps?.ProtocolType,  // Port import
    Connection = scan.ScanExtProps?.Connection,      // Host import
    PackageType = scan.ScanExtProps?.PackageType,
    // Organization chỉ có trong detail
    Organization = includeDetail ? scan.ScanExtProps?.Organization : null
  };

  /// <summary>
  /// RepositoryMetadata prefers Organization and falls back to Connection; when ScanExtProps is
  /// null, every field is null except RepositoryId, which becomes an empty string.
  /// </summary>
  private static JobRepositoryDto BuildRepository(ScanCompositeBase.ScanComposite scan) => new()
  {
    RepositoryId = scan.ScanExtProps?.RepositoryId ?? string.Empty,
    RepositoryName = scan.ScanExtProps?.RepositoryName,
    RepositoryType = scan.ScanExtProps?.RepositoryType,
    RepositoryUrl = null, // Không lưu, dùng Connection (host) thay thế
    RepositoryReference = scan.ScanExtProps?.RepositoryReference,
    RepositoryMetadata = scan.ScanExtProps?.Organization ?? scan.ScanExtProps?.Connection
  };

  private static JobScanInformationDto BuildScanInformation(
      ScanCompositeBase.ScanCompositeWithStatistics scan,
      Workflow? workflow,
      bool includeDetail)
  {
    // Statistics may be null; each count below then becomes 0 and each license list becomes empty,
    // so a scan without statistics still renders.
    var stats = scan.Statistics;

    // Workflow: detail -> workflow đầy đủ; list -> chỉ id/name/deleted
    // Fallback: WorkflowId = DefaultWorkflowId -> Default workflow ảo
    var resolvedWorkflow = workflow ??
        (scan.ScanExtProps?.WorkflowId == WorkflowConstants.DefaultWorkflowId
            ? Workflow.CreateDefaultWorkflow()
            : null);

    // workflowInfo stays null when no workflow was passed and the id is not the default one, so
    // the response then has no Workflow section at all rather than an empty one.
    WorkflowInformation? workflowInfo = null;
    if (resolvedWorkflow is not null)
    {
      // List (includeDetail=false) -> Remediations rỗng; Detail -> có Remediations
      workflowInfo = new WorkflowInformation
      {
        WorkflowId = resolvedWorkflow.Id,
        WorkflowName = resolvedWorkflow.Name,
        WorkflowIsDeleted = resolvedWorkflow.Deleted,
        Remediations = includeDetail
            ? resolvedWorkflow.Remediations.Select(r => r.ToRemediationDto())
            : []
      };
    }

    // BlockedLicensesCount is the size of the same list that Blocked projects; the Select
    // projections are deferred, so they run only when the DTO is enumerated, for example during
    // serialization.
    var licenseInformation = new LicenseInformation
    {
      BlockedLicensesCount = stats?.BlockedLicenses?.Count ?? 0,
      Allowed = stats?.AllowedLicenses is null ? [] : stats.AllowedLicenses.Select(LicenseInfoDto.FromModel),
      Blocked = stats?.BlockedLicenses is null ? [] : stats.BlockedLicenses.Select(LicenseInfoDto.FromModel),
    };
    var packageInformation = new PackageInformation
    {
      TotalPackages = stats?.TotalPackages ?? 0,
      VulnerablePackages = stats?.PackagesWithVulnerabilities ?? 0,
    };

    // TriggerEvent falls back to the enum's name when ScanType has no entry in
    // ScanTypeToTriggerEvent, so a scan type without a mapping still yields readable text.
    return new JobScanInformationDto
    {
      FilesProcessed = stats?.TotalFiles ?? 0,

      Malware = new JobMalwareCountsDto
      {
        InfectedFiles = stats?.InfectedFiles ?? 0
      },

      Secrets = new JobSecretsCountsDto
      {
        FilesWithSecrets = stats?.FilesWithSecrets ?? 0
      },

      Vulnerabilities = new JobVulnerabilityCountsDto
      {
        Critical = stats?.Critical ?? 0,
        High = stats?.High ?? 0,
        Medium = stats?.Medium ?? 0,
        Low = stats?.Low ?? 0,
        Unknown = stats?.Unknown ?? 0,
        Total = stats?.TotalVulnerabilities ?? 0
      },
      Licenses = licenseInformation,
      Workflow = workflowInfo,
      Package = packageInformation,

      ScannedOn = scan.StartTime,
      StopTime = scan.StopTime,

      // Map ScanType enum -> trigger event
      TriggerEvent = ScanInformation.ScanTypeToTriggerEvent.TryGetValue(scan.ScanType, out var triggerEvent)
            ? triggerEvent
            : scan.ScanType.ToString(),

      // Errors chỉ include ở detail endpoint
      Errors = includeDetail ? scan.Errors : null,
    };
  }

  /// <summary>
  /// Scanning and discovery states are passed through unchanged, and both progress values are
  /// always null, the same as on the scheduled path.
  /// </summary>
  private static JobScanStatusDto BuildScanStatus(ScanCompositeBase.ScanComposite scan) => new()
  {
    ScanningState = scan.ScanningState,
    DiscoveryState = scan.DiscoveryState,

    // ScanJob không có progress
    ScanProgress = null,
    UploadProgress = null
  };
}
