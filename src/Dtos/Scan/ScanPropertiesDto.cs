/*
 * Filter set for scan listings read from the query string. Each property binds to the query key
 * named in its FromQuery attribute, and the nullable members stay null when that key is absent.
 */
using System.Diagnostics.CodeAnalysis;
using Mddso.Common.Models;
using Microsoft.AspNetCore.Mvc;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Scan;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Dtos")]
public class ScanPropertiesDto
{
    /// <summary>
    /// Array properties bind repeated keys, so ?Status=A&amp;Status=B fills two entries.
    /// </summary>
    [FromQuery(Name = "Type")]
    public ProtocolType[]? Types { get; init; }
    
    [FromQuery(Name = "TimeFrame")]
    public TimeFrame? TimeFrame { get; init; }

    [FromQuery(Name = "Vulnerabilities")] 
    public VulnerabilityType[]? Vulnerabilities { get; init; }

    [FromQuery(Name = "LicenseRisks")]
    public string[]? LicenseRisks { get; init; }

    [FromQuery(Name = "Status")] 
    public ScanningState[]? Status { get; init; }

    [FromQuery(Name = "Workflow")]
    public string? Workflow { get; init; }

    [FromQuery(Name = "Connection")]
    public string? Connection { get; init; }

    [FromQuery(Name = "Secrets")]
    public bool? Secrets { get; init; }

    [FromQuery(Name = "Threats")]
    public bool? Threats { get; init; }

    [FromQuery(Name = "Search")]
    public string? Search { get; init; }
    
    [FromQuery(Name = "ConnectionType")]
    public StorageContentType? ConnectionType { get; init; }
    
    [FromQuery(Name = "RepositoryId")]
    public string? RepositoryId { get; init; }
    
    [FromQuery(Name = "Latest")]
    public bool? Latest { get; init; }
    
    /// <summary>
    /// Unlike the other filters, this is not null by default: it starts with OnDemand and Scheduled
    /// unless the request supplies TriggerEvent values.
    /// </summary>
    [FromQuery(Name = "TriggerEvent")]
    public string[] TriggerEvent { get; init; } = [ "OnDemand",
        "Scheduled"
    ];
}
