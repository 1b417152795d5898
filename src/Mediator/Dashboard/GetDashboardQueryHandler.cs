/*
 * Serves dashboard requests by validating the window and time zone strings, loading the cached
 * summary and trend scan points, and rebuilding trend buckets in the caller's time zone. Invalid
 * input returns Error before the cache is touched. The cache calls receive only the connection and
 * window, so the time zone is applied afterwards by BuildTrends on every request. Any exception
 * from the cache or the builder is logged and returned as InternalError.
 */
using Mddso.Core.Common.Caching;
using Mddso.Core.Common.Dashboard;
using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Text.Json.Serialization;
using Jalridex.Mddso.Api.Domain.Http;

namespace Jalridex.Mddso.Api.Mediator.Dashboard;

public sealed class GetDashboardQueryHandler
	: IRequestHandler<GetDashboardQuery, GetDashboardQueryResponse>
{
	private readonly IDashboardResponseCache _dashboardResponseCache;
	private readonly IDashboardResponseBuilder _dashboardResponseBuilder;
	private readonly ILogger<GetDashboardQueryHandler> _logger;

	public GetDashboardQueryHandler(
		IDashboardResponseCache dashboardResponseCache,
		IDashboardResponseBuilder dashboardResponseBuilder,
		ILogger<GetDashboardQueryHandler> logger)
	{
		_dashboardResponseCache = dashboardResponseCache;
		_dashboardResponseBuilder = dashboardResponseBuilder;
		_logger = logger;
	}

	public async Task<GetDashboardQueryResponse> Handle(
		GetDashboardQuery request,
		CancellationToken cancellationToken)
	{
		// Unrecognized window tokens are rejected up front so clients can detect typos.
		if (!DashboardWindowParser.TryParse(request.Window, out var window))
		{
			// The window is checked first, so a request with both a bad window and a bad time zone
			// reports only the window error.
			return new GetDashboardQueryResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseMessage = DashboardWindowParser.BuildInvalidWindowMessage(request.Window)
			};
		}

		// Unrecognized time zone values are likewise rejected. Absent / null / empty values
		// map to UTC.
		if (!DashboardTimeZoneParser.TryParse(request.TimeZoneId, out var timeZone))
		{
			return new GetDashboardQueryResponse
			{
				Result = HandlerResponse.ResultType.Error,
				ResponseMessage = DashboardTimeZoneParser.BuildInvalidTimeZoneMessage(request.TimeZoneId)
			};
		}

		try
		{
			// A ConnectionId selects that connection's cached data; null selects the aggregate
			// across all connections.
			var cacheHit = request.ConnectionId is { } nodeConnectionId
				? await _dashboardResponseCache.GetForConnection(nodeConnectionId, window, cancellationToken)
				: await _dashboardResponseCache.GetAll(window, cancellationToken);

			var trends = _dashboardResponseBuilder.BuildTrends(cacheHit.TrendScanPoints, window, timeZone);
			return new GetDashboardQueryResponse
			{
				Result = HandlerResponse.ResultType.Success,
				ResponseMessage = "Dashboard retrieved successfully.",
				Dashboard = new DashboardResponse
				{
					Summary = cacheHit.Summary,
					Trends = trends
				}
			};
		}
		catch (Exception ex)
		{
			// This catch covers every exception type, cancellation included, and nothing is
			// rethrown.
			_logger.LogError(ex,
				"Error while building the dashboard response.");
			return new GetDashboardQueryResponse
			{
				Result = HandlerResponse.ResultType.InternalError,
				ResponseMessage = "An error occurred while building the dashboard response."
			};
		}
	}
}
