using Microsoft.AspNetCore.Mvc;
using Mddso.Common.Models;
using jalridex.mdss.core.infrastructure;

namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Query string of GET api/jobs: paging, sorting, search and the job filters. Array filters take
/// the key once per value.
/// </summary>
public sealed class GetJobsQueryDto
{
    /// <summary>
    /// One-based page; zero or less means the first page.
    /// </summary>
    [FromQuery(Name = "Page")]
    public int Page { get; init; } = 1;

    /// <summary>
    /// Jobs per page; zero or less means the default (20).
    /// </summary>
    [FromQuery(Name = "PageSize")]
    public int PageSize { get; init; } = 20;

    /// <summary>
    /// Column of the scans to sort by.
    /// </summary>
    [FromQuery(Name = "SortBy")]
    public string? SortBy { get; init; }

    /// <summary>
    /// "Asc" sorts ascending; anything else descending.
    /// </summary>
    [FromQuery(Name = "SortDir")]
    public string? SortDir { get; init; }

    /// <summary>
    /// Free text matched against id, name, repository, workflow, reference, service and connection.
    /// </summary>
    [FromQuery(Name = "Search")]
    public string? Search { get; init; }

    [FromQuery(Name = "TriggerType")]
    public JobTriggerType[]? TriggerType { get; init; }

    [FromQuery(Name = "Priority")]
    public int[]? Priority { get; init; }

    [FromQuery(Name = "Status")]
    public ScanningState[]? Status { get; init; }

    [FromQuery(Name = "WorkflowId")]
    public string[]? WorkflowId { get; init; }

    /// <summary>
    /// Storage (service) id.
    /// </summary>
    [FromQuery(Name = "Service")]
    public string? Service { get; init; }

    /// <summary>
    /// Repository id.
    /// </summary>
    [FromQuery(Name = "Repository")]
    public string? Repository { get; init; }

    [FromQuery(Name = "ConnectionType")]
    public StorageContentType? ConnectionType { get; init; }

    [FromQuery(Name = "Type")]
    public ProtocolType[]? Types { get; init; }

    [FromQuery(Name = "Vulnerabilities")]
    public VulnerabilityType[]? Vulnerabilities { get; init; }

    /// <summary>
    /// "Allowed" and/or "Blocked".
    /// </summary>
    [FromQuery(Name = "LicenseRisks")]
    public string[]? LicenseRisks { get; init; }

    [FromQuery(Name = "Threats")]
    public bool? Threats { get; init; }

    [FromQuery(Name = "Secrets")]
    public bool? Secrets { get; init; }

    [FromQuery(Name = "TimeFrame")]
    public TimeFrame? TimeFrame { get; init; }
}
