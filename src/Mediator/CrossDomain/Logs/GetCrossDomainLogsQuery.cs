/*
 * Mediator request for cross-domain logs; callers must set Options, since its default is null.
 */
using MediatR;
using Mddso.Common.Data.Repositories.Generics;
using Jalridex.Mddso.Api.Dtos.CrossDomain;

namespace Jalridex.Mddso.Api.Mediator.CrossDomain.Logs;

public class GetCrossDomainLogsQuery : IRequest<GetCrossDomainLogsQueryResponse>
{
	public QueryOptions Options { get; init; } = null!;
}
