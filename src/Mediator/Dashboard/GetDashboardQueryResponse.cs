/*
 * Dashboard result; Dashboard is filled only when Result is Success.
 */
using Mddso.Core.Common.Dtos;
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.Dashboard;

public sealed class GetDashboardQueryResponse : HandlerResponse
{
	public DashboardResponse? Dashboard { get; init; }
}
