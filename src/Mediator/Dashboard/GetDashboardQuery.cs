using Mddso.Core.Common.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Jalridex.Mddso.Api.Mediator.Dashboard;

/// <summary>
/// Retrieves the MDDS dashboard data.
/// </summary>
public sealed class GetDashboardQuery : IRequest<GetDashboardQueryResponse>
{
	/// <summary>
	/// Connection identifier. Null means the aggregated environment view
	/// across all connections.
	/// </summary>
	public Guid? ConnectionId { get; init; }

	/// <summary>
	/// Optional recency window for trend charts. Parsed by <see cref="DashboardWindowParser"/>;
	/// absent defaults to <see cref="DashboardWindow.Month"/>, unrecognized values are rejected.
	/// </summary>
	public string? Window { get; init; }

	/// <summary>
	/// Optional time zone identifier (e.g. <c>America/Los_Angeles</c>) used to anchor
	/// trend bucket boundaries in the caller's time zone. Parsed by <see cref="DashboardTimeZoneParser"/>;
	/// absent or empty defaults to UTC, unrecognized values are rejected.
	/// </summary>
	public string? TimeZoneId { get; init; }
}
