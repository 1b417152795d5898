/*
 * Answers the dashboard-wide leaderboard request in two stages. First the window string is parsed
 * with DashboardWindowParser. Only a parsed window reaches the top-risky repositories cache,
 * together with the optional count. A window that fails to parse yields an Error response with the
 * parser's message and no cache call. Any exception from the cache is logged and yields an
 * InternalError response with a generic message.
 */
using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Caching;
using MediatR;
using Microsoft.Extensions.Logging;
using Jalridex.Mddso.Api.Mediator.Dashboard;
namespace Jalridex.Mddso.Api.Mediator.Scans.TopRisky;

/// <summary>
/// Query to retrieve the dashboard's cached top-risky repositories leaderboard
/// for a given window.
/// </summary>
public sealed class GetTopRiskyRepositoriesQuery : IRequest<GetTopRiskyRepositoriesResponse>
{
    /// <summary>
    /// Dashboard window for which the leaderboard is requested.
    /// </summary>
    public string Window { get; init; } = null!;

    /// <summary>
    /// Maximum number of repositories to return.
    /// </summary>
    public int? Count { get; init; }
}

/// <summary>
/// Default query handler — returns the dashboard-wide leaderboard
/// for the requested window from <see cref="ITopRiskyRepositoriesCache"/>.
/// </summary>
public sealed class GetTopRiskyRepositoriesQueryHandler
    : IRequestHandler<GetTopRiskyRepositoriesQuery, GetTopRiskyRepositoriesResponse>
{
    private readonly ITopRiskyRepositoriesCache _topRiskyRepositoriesCache;
    private readonly ILogger<GetTopRiskyRepositoriesQueryHandler> _logger;

    public GetTopRiskyRepositoriesQueryHandler(
        ITopRiskyRepositoriesCache topRiskyRepositoriesCache,
        ILogger<GetTopRiskyRepositoriesQueryHandler> logger)
    {
        _topRiskyRepositoriesCache = topRiskyRepositoriesCache;
        _logger = logger;
    }

    public async Task<GetTopRiskyRepositoriesResponse> Handle(
        GetTopRiskyRepositoriesQuery request, CancellationToken cancellationToken)
    {
        // Validation sits before the try block, so a bad window is reported as a caller error
        // rather than an internal one. TryParse and the message builder both see the raw string,
        // which is null when Window was never set.
        if (!DashboardWindowParser.TryParse(request.Window, out var window))
        {
            return new GetTopRiskyRepositoriesResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = DashboardWindowParser.BuildInvalidWindowMessage(request.Window)
            };
        }

        try
        {
            // Uses the parsed window, not the request string; Count is passed through unchanged.
            var repositories = await _topRiskyRepositoriesCache.GetAll(
                window, request.Count, cancellationToken);

            return new GetTopRiskyRepositoriesResponse
            {
                Result = HandlerResponse.ResultType.Success,
                TopRiskyRepositories = repositories
            };
        }
        catch (Exception ex)
        {
            // Logs the parsed window rather than the raw request value.
            _logger.LogError(ex,
                "Error while building the top-risky repositories response for window {Window}.",
                window);

            return new GetTopRiskyRepositoriesResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while building the top-risky repositories response."
            };
        }
    }
}
