/*
 * Describes one scan's outcome for API output: malware and secret flags, summaries of
 * vulnerabilities, licenses, workflow and packages, the risk score, timing, the trigger event and
 * errors. Nested license, workflow and package types group their counts and lists. A shared static
 * map gives the trigger-event text for each of the three listed scan types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Packages;
using Jalridex.Mddso.Api.Dtos.Remediation;
using Jalridex.Mddso.Api.Dtos.Scan;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Models;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class ScanInformation
{
    /// <summary>
    /// InitializeDefaultValues fills this map with text equal to each enum member's name. A
    /// ScanType value outside the three listed throws KeyNotFoundException on indexer lookup.
    /// </summary>
    public readonly static Dictionary<ScanType, string> ScanTypeToTriggerEvent = InitializeDefaultValues();

    public required bool Malware { get; init; }
    public required bool Secret { get; init; }
    public required VulnerabilityIssues VulnerabilityIssues { get; init; }
    public required LicenseInformation Licenses { get; init; }
    public required WorkflowInformation Workflow { get; init; }
    /// <summary>
    /// Unlike the other properties, Package has a setter, so it can be replaced after construction.
    /// </summary>
    public required PackageInformation Package { get; set; }
    public required int RiskScore { get; init; }
    public RiskBreakdownDto? RiskBreakdown { get; init; }
    public required DateTime ScannedOn { get; init; }
    public required DateTime StopTime { get; init; }
    public required string TriggerEvent { get; init; }
    private static Dictionary<ScanType, string> InitializeDefaultValues() => new()
    {
       { ScanType.OnDemand, "OnDemand" },
       { ScanType.Scheduled, "Scheduled" },
       { ScanType.Realtime, "Realtime" }
    };
    public required IEnumerable<string> Errors { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class LicenseInformation
{
    /// <summary>
    /// The count is stored separately from Blocked, so nothing here keeps it equal to that list's
    /// length.
    /// </summary>
    public required int BlockedLicensesCount { get; init; }
    public required IEnumerable<LicenseInfoDto> Allowed { get; init; }
    public required IEnumerable<LicenseInfoDto> Blocked { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class WorkflowInformation
{
    public required string WorkflowId { get; init; }
    public required string WorkflowName { get; init; }
    public required bool WorkflowIsDeleted { get; init; }
    public required IEnumerable<RemediationDto> Remediations { get; init; }
}

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
[Serializable]
public class PackageInformation
{
    public required int TotalPackages { get; init; }
    public required int VulnerablePackages { get; init; }
}
