using System.Linq.Expressions;
using LinqKit;
using Mddso.Common.Data.Projections;
using Mddso.Common.Extensions;
using Mddso.Common.Models;
using Mddso.Core.Common;
using Jalridex.Mddso.Api.Dtos.Jobs;
using Jalridex.Mddso.Api.Dtos.Scan;
using jalridex.mdss.core.infrastructure;
using Microsoft.EntityFrameworkCore;


namespace Jalridex.Mddso.Api.Helpers.ScanHelpers;

internal static partial class ScanFilterBuilder
{
    // Sentinel ProtocolType for direct-file scans.
    private static readonly string DirectFileProtocolType = "DirectFile";

    // Sentinels for the LicenseRisks filter dimension.
    private const string LicenseRiskAllowed = "Allowed";
    private const string LicenseRiskBlocked = "Blocked";

    /// <summary>
    /// Builds an expression to filter dictionaries (Scans).
    /// Operates on ScanCompositeProjectionSql.
    /// </summary>
    public static Expression<Func<ScanCompositeProjectionSql, bool>> BuildScanFilters(ScanPropertiesDto? props)
    {
        Expression<Func<ScanCompositeProjectionSql, bool>> filter = s => true;

        // Properties
        if (!string.IsNullOrEmpty(props?.Connection))
            filter = filter.And(s => s.AdditionalProperties != null && s.AdditionalProperties.ServiceName == props.Connection);

        if (!string.IsNullOrEmpty(props?.Workflow))
            filter = filter.And(s => s.AdditionalProperties!.WorkflowId == props.Workflow);

        if (props?.ConnectionType.HasValue == true)
        {
            // The protocol set comes from GetProtocolsForConnectionType; an empty set adds no
            // condition, so the connection type is then ignored.
            var connectionTypeProtocols = GetProtocolsForConnectionType(props.ConnectionType.Value).ToArray();
            if (connectionTypeProtocols.Length > 0)
            {
                filter = filter.And(s => s.AdditionalProperties != null && connectionTypeProtocols.Contains(s.AdditionalProperties.ProtocolType));
            }
        }

        if (props?.Types is { Length: > 0 })
        {
            // Protocol types are compared by their enum names, so each ProtocolType value stored
            // on a scan must equal the ToString form of its enum member.
            var types = props.Types.Select(t => t.ToString()).ToArray();
            filter = filter.And(s => s.AdditionalProperties != null && types.Contains(s.AdditionalProperties.ProtocolType));
        }

        if (props?.Status is { Length: > 0 })
        {
            var status = props.Status;
            filter = filter.And(s => status.Contains(s.ScanningState));
        }

        // Runs only when TriggerEvent is non-empty and holds no "all" in any case; a null or empty
        // list makes the comparison null, not false, so DefaultStorage scans are then kept.
        if (props?.TriggerEvent?.Any(te => te.Equals("all", StringComparison.OrdinalIgnoreCase)) == false)
            filter = filter.And(s => s.AdditionalProperties != null && s.AdditionalProperties.ServiceName != "DefaultStorage");

        if (props?.TriggerEvent is { Length: > 0 })
        {
            // Map job trigger types to scan types
            var triggerTypeMap = new Dictionary<string, ScanType[]>
            {
                ["ondemand"] = [ScanType.ScanNow],
                ["scheduled"] = [ScanType.Scheduled],
                ["realtime"] = [ScanType.RealTime],
                ["all"] = Enum.GetValues<ScanType>()
            };

            var scanTypes = new List<ScanType>();
            // Trigger names are lowered before lookup, so the map keys must stay lowercase.
            foreach (var te in props.TriggerEvent.Select(te => te.ToLowerInvariant()))
            {
                // First check the dictionary for known alias mappings
                if (triggerTypeMap.TryGetValue(te, out var mappedTypes))
                {
                    // "all" adds every ScanType, RealTime included, which undoes the RealTime
                    // exclusion applied when no trigger is given.
                    scanTypes.AddRange(mappedTypes);
                }
                else if (Enum.TryParse<ScanType>(te, true, out var parsed))
                {
                    scanTypes.Add(parsed);
                }
            }
            // If no value maps or parses, no ScanType condition is added and the RealTime
            // exclusion in the else branch is not applied either.
            if (scanTypes.Count > 0)
            {
                filter = filter.And(s => scanTypes.Contains(s.ScanType));
            }
        }
        else
        {
            // Exclude RealTime scans when trigger events are not specified
            filter = filter.And(s => s.ScanType != ScanType.RealTime);
        }

        if (!string.IsNullOrEmpty(props?.Search))
        {
            // The term is trimmed but % and _ are not escaped, so those characters act as ILike
            // wildcards. For example, "ab_1" also matches "abX1".
            var search = props.Search.Trim();
            filter = filter.And(s =>
                EF.Functions.ILike(s.Id, $"%{search}%") ||  // Scan ID
                (s.AdditionalProperties != null && (
                    EF.Functions.ILike(s.AdditionalProperties.RepositoryName ?? string.Empty, $"%{search}%") ||
                    EF.Functions.ILike(s.AdditionalProperties.WorkflowName ?? string.Empty, $"%{search}%") ||
                    EF.Functions.ILike(s.AdditionalProperties.RepositoryReference ?? string.Empty, $"%{search}%")
                )));
        }

        // Apply common filters (TimeFrame and DirectScans disabled).
        filter = ApplyCommonScanFilters(filter, props?.TimeFrame);

        return filter;
    }

    /// <summary>
    /// Builds an expression to filter jobs.
    /// </summary>
    public static Expression<Func<ScanCompositeProjectionSql, bool>> BuildJobFilters(GetJobsQueryDto query)
    {
        Expression<Func<ScanCompositeProjectionSql, bool>> filter = s => true;

        // Apply property-based filters
        filter = ApplyJobPropertyFilters(filter, query);

        // Apply finding-based filters
        filter = ApplyJobFindingFilters(filter, query);

        // Apply common filters (TimeFrame and DirectScans disabled).
        filter = ApplyCommonScanFilters(filter, query?.TimeFrame);

        return filter;
    }

    private static Expression<Func<ScanCompositeProjectionSql, bool>> ApplyJobPropertyFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter, GetJobsQueryDto query)
    {
        // Trigger Type Filter - convert job trigger types to scan types
        if (query?.TriggerType is { Length: > 0 })
            filter = filter.And(BuildTriggerTypeFilter(query.TriggerType));

        // Priority Filter
        if (query?.Priority is { Length: > 0 })
        {
            var priorities = query.Priority;
            filter = filter.And(s => priorities.Contains(s.Priority));
        }

        // Status Filter
        if (query?.Status is { Length: > 0 })
        {
            var status = query.Status;
            filter = filter.And(s => status.Contains(s.ScanningState));
        }

        // Workflow Filter (multiple)
        if (query?.WorkflowId is { Length: > 0 })
        {
            var workflowIds = query.WorkflowId;
            filter = filter.And(s => s.AdditionalProperties != null &&
                                     s.AdditionalProperties.WorkflowId != null &&
                                     workflowIds.Contains(s.AdditionalProperties.WorkflowId));
        }

        // Service Filter
        if (!string.IsNullOrEmpty(query?.Service))
            filter = filter.And(s => s.StorageId == query.Service);

        // Repository Filter
        if (!string.IsNullOrEmpty(query?.Repository))
            filter = filter.And(s => s.AdditionalProperties != null && s.AdditionalProperties.RepositoryId == query.Repository);

        // Connection Type Filter - convert to protocol types
        if (query?.ConnectionType.HasValue == true)
        {
            var connectionTypeProtocols = GetProtocolsForConnectionType(query.ConnectionType.Value).ToArray();
            if (connectionTypeProtocols.Length > 0)
            {
                filter = filter.And(s => s.AdditionalProperties != null && connectionTypeProtocols.Contains(s.AdditionalProperties.ProtocolType));
            }
        }

        // Protocol Type Filter (multiple)
        if (query?.Types is { Length: > 0 })
        {
            var types = query.Types.Select(t => t.ToString()).ToArray();
            filter = filter.And(s => s.AdditionalProperties != null && types.Contains(s.AdditionalProperties.ProtocolType));
        }

        return filter;
    }

    private static Expression<Func<ScanCompositeProjectionSql, bool>> ApplyJobFindingFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter, GetJobsQueryDto? query)
    {
        // Threats Filter
        if (query?.Threats == true)
            filter = filter.And(s => s.ScanStatistics != null && s.ScanStatistics.InfectedFiles > 0);

        // Secrets Filter
        if (query?.Secrets == true)
            filter = filter.And(s => s.ScanStatistics != null && s.ScanStatistics.FilesWithSecrets > 0);

        // Vulnerabilities Filter (multiple severity filters with OR logic)
        if (query?.Vulnerabilities is { Length: > 0 })
            filter = filter.And(BuildVulnerabilitiesFilter(query.Vulnerabilities));

        // License Risks Filter
        if (query?.LicenseRisks is { Length: > 0 })
        {
            // Contains is exact and case-sensitive, so "allowed" matches neither sentinel and ends
            // up in the blocked-license branch.
            var wantsAllowed = query.LicenseRisks.Contains(LicenseRiskAllowed);
            var wantsBlocked = query.LicenseRisks.Contains(LicenseRiskBlocked);

            filter = filter.And(BuildLicenseRiskFilter(wantsAllowed, wantsBlocked));
        }

        return filter;
    }

    /// <summary>
    /// Applies common filters shared between Scans and Jobs.
    /// </summary>
    private static Expression<Func<ScanCompositeProjectionSql, bool>> ApplyCommonScanFilters(
        Expression<Func<ScanCompositeProjectionSql, bool>> filter, TimeFrame? timeFrame)
    {
        // Time Frame Filter
        if (timeFrame.HasValue)
        {
            var (start, end) = ConvertTimeFrameToRange(timeFrame.Value);
            // Both ends are inclusive, and UtcNow is read when the filter is built, not when the
            // query runs.
            filter = filter.And(s => s.StartTime >= start && s.StartTime <= end);
        }

        // DirectScans exclusion: when IncludeDirectScansInViews is false,
        // direct file scans are excluded via ProtocolType != "DirectFile".
        if (!CoreEnvironmentVariables.IncludeDirectScansInViews)
        {
            // Rows with no AdditionalProperties count as non-direct and are kept.
            filter = filter.And(s => s.AdditionalProperties == null || s.AdditionalProperties.ProtocolType != DirectFileProtocolType);
        }

        return filter;
    }

    /// <summary>
    /// Builds a filter for trigger types by mapping job trigger types to scan types.
    /// </summary>
    private static Expression<Func<ScanCompositeProjectionSql, bool>> BuildTriggerTypeFilter(JobTriggerType[] triggerTypes)
    {
        var containsDirectFile = triggerTypes.Contains(JobTriggerType.DirectFile);

        var scanTypes = triggerTypes
            .Where(t => t != JobTriggerType.DirectFile)
            .Select(MapTriggerType)
            .Distinct()
            .ToArray();

        // Starts from false so the branches below widen it with Or; with no branch taken the
        // filter matches nothing.
        Expression<Func<ScanCompositeProjectionSql, bool>> filter = s => false;

        if (scanTypes.Length > 0)
        {
            // Scans of the chosen types are kept only when they are not direct-file, so a ScanNow
            // request does not also return direct-file scans that share the ScanNow type.
            filter = filter.Or(s => scanTypes.Contains(s.ScanType) &&
                                    (s.AdditionalProperties == null || s.AdditionalProperties.ProtocolType != DirectFileProtocolType));
        }

        if (containsDirectFile)
        {
            // Direct-file scans are matched by ProtocolType alone, whatever their ScanType.
            filter = filter.Or(s => s.AdditionalProperties != null && s.AdditionalProperties.ProtocolType == DirectFileProtocolType);
        }

        return filter;
    }

    /// <summary>
    /// Builds a filter for vulnerability severities (OR logic).
    /// </summary>
    private static Expression<Func<ScanCompositeProjectionSql, bool>> BuildVulnerabilitiesFilter(VulnerabilityType[] severities)
    {
        // Starts from false so each severity widens the match; if every value hits the default arm
        // the filter matches nothing.
        var severityFilter = PredicateBuilder.New<ScanCompositeProjectionSql>(false);

        // Distinct keeps a repeated severity from adding the same Or term twice.
        foreach (var severity in severities.Distinct())
        {
            severityFilter = severity switch
            {
                VulnerabilityType.Critical => severityFilter.Or(s => s.ScanStatistics != null && s.ScanStatistics.Critical > 0),
                VulnerabilityType.High => severityFilter.Or(s => s.ScanStatistics != null && s.ScanStatistics.High > 0),
                VulnerabilityType.Medium => severityFilter.Or(s => s.ScanStatistics != null && s.ScanStatistics.Medium > 0),
                VulnerabilityType.Low => severityFilter.Or(s => s.ScanStatistics != null && s.ScanStatistics.Low > 0),
                VulnerabilityType.Unknown => severityFilter.Or(s => s.ScanStatistics != null && s.ScanStatistics.Unknown > 0),
                _ => severityFilter
            };
        }

        return severityFilter;
    }

    /// <summary>
    /// Builds a filter for license risks.
    /// </summary>
    private static Expression<Func<ScanCompositeProjectionSql, bool>> BuildLicenseRiskFilter(bool wantsAllowed, bool wantsBlocked)
    {
        // "Allowed" alone selects scans that contain allowed licenses and none blocked.
        // Otherwise scans that contain blocked licenses are selected.
        if (wantsAllowed && !wantsBlocked)
        {
            // Only "Allowed" without "Blocked" uses this branch; a scan must have at least one
            // allowed license and no blocked ones, with a null blocked list counted as empty.
            return s => s.ScanStatistics != null && s.ScanStatistics.AllowedLicenses != null && s.ScanStatistics.AllowedLicenses.Count > 0 && (s.ScanStatistics.BlockedLicenses == null || s.ScanStatistics.BlockedLicenses.Count == 0);
        }

        // "Blocked" alone, both values together, or only unrecognised values all fall through to
        // here and select scans with at least one blocked license.
        return s => s.ScanStatistics != null && s.ScanStatistics.BlockedLicenses != null && s.ScanStatistics.BlockedLicenses.Count > 0;
    }

    /// <summary>
    /// Maps a job trigger type to the corresponding scan type.
    /// </summary>
    public static ScanType MapTriggerType(JobTriggerType triggerType) => triggerType switch
    {
        JobTriggerType.ScanNow => ScanType.ScanNow,
        JobTriggerType.Scheduled => ScanType.Scheduled,
        JobTriggerType.RealTime => ScanType.RealTime,
        JobTriggerType.DirectFile => ScanType.ScanNow,
        _ => ScanType.ScanNow
    };

    /// <summary>
    /// Maps a scan type back to the corresponding job trigger type.
    /// </summary>
    public static JobTriggerType MapScanType(ScanType scanType) => MapScanType(scanType, null);

    /// <summary>
    /// Maps a scan type back to the corresponding job trigger type, with optional protocol type override.
    /// Direct file scans are identified by protocolType and mapped to JobTriggerType.DirectFile.
    /// </summary>
    public static JobTriggerType MapScanType(ScanType scanType, string? protocolType)
    {
        // Exact, case-sensitive match; a ProtocolType of DirectFile wins over any ScanType.
        if (protocolType == DirectFileProtocolType)
            return JobTriggerType.DirectFile;

        return scanType switch
        {
            ScanType.ScanNow => JobTriggerType.ScanNow,
            ScanType.Scheduled => JobTriggerType.Scheduled,
            ScanType.RealTime => JobTriggerType.RealTime,
            _ => JobTriggerType.ScanNow
        };
    }

    /// <summary>
    /// Converts a TimeFrame to a date range.
    /// </summary>
    public static (DateTime start, DateTime end) ConvertTimeFrameToRange(TimeFrame tf)
    {
        return tf switch
        {
            TimeFrame.Day1 => (DateTime.UtcNow.AddDays(-1), DateTime.UtcNow),
            TimeFrame.Day2 => (DateTime.UtcNow.AddDays(-2), DateTime.UtcNow),
            TimeFrame.Day3 => (DateTime.UtcNow.AddDays(-3), DateTime.UtcNow),
            TimeFrame.Day7 => (DateTime.UtcNow.AddDays(-7), DateTime.UtcNow),
            TimeFrame.Day30 => (DateTime.UtcNow.AddDays(-30), DateTime.UtcNow),
            TimeFrame.Day90 => (DateTime.UtcNow.AddDays(-90), DateTime.UtcNow),
            TimeFrame.All => (DateTime.UtcNow.AddDays(-999), DateTime.UtcNow), // Arbitrary large range
            _ => (DateTime.UtcNow.AddDays(-1), DateTime.UtcNow) // Default to last day
        };
    }
}
