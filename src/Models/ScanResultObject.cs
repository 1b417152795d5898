/*
 * Serializable record of one repository scan. It holds where the scan ran, which reference and
 * connection were used, and the start, stop and duration. It also holds vulnerability totals, the
 * scan and discovery states, and counts of blocked licenses, infected files and files with
 * secrets.
 */
using System;
using System.Collections.Generic;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace Jalridex.Mddso.Api.Models;

[Serializable]
public sealed class ScanResultObject
{
    public required string ServiceId { get; init; }

    public required string RepositoryId { get; init; }

    public required string RepositoryName { get; init; }

    /// <summary>
    /// RepositoryType and Errors are the only optional members; every other member must be set at
    /// initialization.
    /// </summary>
    public string? RepositoryType { get; init; }
    
    public required string ReferenceUsedForScanning { get; init; }
    
    public required string ScanId { get; init; }
    
    public required ProtocolType ProtocolType { get; init; }
    
    public required string Connection { get; init; }
    
    public required string PackageType { get; init; }
    
    public required string Organization { get; init; }
    
    public required DateTime StartTime { get; init; }
    
    public required DateTime StopTime { get; init; }
    
    /// <summary>
    /// Duration is set on its own and is not computed here from StartTime and StopTime.
    /// </summary>
    public required TimeSpan Duration { get; init; }
    
    public required VulnerabilityIssues VulnerabilityIssues { get; init; }
    
    public required ScanningState ScanStatus { get; init; }
    
    public required DiscoveryState DiscoveryStatus { get; init; }
    
    public IEnumerable<string>? Errors { get; init; }
    
    public required int BlockedLicensesCount { get; init; }
    
    public required int InfectedFiles { get; init; }
    
    public required int FilesWithSecrets { get; init; }
}
