/*
 * Logs query result: the log DTOs (empty by default) plus flags for whether adjacent pages exist.
 */
using Jalridex.Mddso.Api.Domain.Http;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;

public class GetCrossDomainLogsQueryResponse : HandlerResponse
{
	public bool HasNextPage { get; init; }
	public bool HasPreviousPage { get; init; }
	public IEnumerable<CrossDomainLogDto> Logs { get; init; } = Array.Empty<CrossDomainLogDto>();
}
