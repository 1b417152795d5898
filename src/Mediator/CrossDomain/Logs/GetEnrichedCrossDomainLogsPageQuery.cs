using MediatR;
using Jalridex.Mddso.Api.Models;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;

/// <summary>
/// CQRS query that returns a paginated list of cross-domain transfer logs,
/// enriched with per-storage metadata and sorted by most recent timestamp first.
/// </summary>
public class GetEnrichedCrossDomainLogsPageQuery : IRequest<CrossDomainLogsPageDto>
{
    /// <summary>Zero-based page number.</summary>
    public required int Page { get; init; }

    /// <summary>Number of records per page.</summary>
    public required int PageSize { get; init; }
}
