/*
 * Answers a per-connection leaderboard request by passing the service ID and optional count
 * straight to the top-risky repositories cache and wrapping the resulting list in a response. The
 * request has no window and is not validated here. Any exception from the cache is logged with the
 * service ID and turned into an InternalError response with a generic message, so the exception
 * never reaches the caller.
 */
using Mddso.Core.Common.Dtos;
using Mddso.Core.Common.Caching;
using MediatR;
using Microsoft.Extensions.Logging;
namespace Jalridex.Mddso.Api.Mediator.Scans.TopRisky;

/// <summary>
/// Query to retrieve the dashboard's cached top-risky repositories leaderboard
/// for a specific connection.
/// </summary>
public sealed class GetTopRiskyRepositoriesByConnectionQuery : IRequest<GetTopRiskyRepositoriesResponse>
{
    /// <summary>
    /// The connection's service ID.
    /// </summary>
    public required string ServiceId { get; init; }

    /// <summary>
    /// Maximum number of repositories to return.
    /// </summary>
    public int? Count { get; init; }
}

/// <summary>
/// Per-connection query handler — returns the leaderboard for the single target
/// connection from <see cref="ITopRiskyRepositoriesCache"/>.
/// </summary>
public sealed class GetTopRiskyRepositoriesByConnectionQueryHandler
    : IRequestHandler<GetTopRiskyRepositoriesByConnectionQuery, GetTopRiskyRepositoriesResponse>
{
    /// <summary>
    /// Source of the leaderboard; this handler does no ranking or trimming of its own.
    /// </summary>
    private readonly ITopRiskyRepositoriesCache _topRiskyRepositoriesCache;
    private readonly ILogger<GetTopRiskyRepositoriesByConnectionQueryHandler> _logger;

    public GetTopRiskyRepositoriesByConnectionQueryHandler(
        ITopRiskyRepositoriesCache topRiskyRepositoriesCache,
        ILogger<GetTopRiskyRepositoriesByConnectionQueryHandler> logger)
    {
        _topRiskyRepositoriesCache = topRiskyRepositoriesCache;
        _logger = logger;
    }

    /// <summary>
    /// Succeeds with whatever list the cache returns for the connection; Count is forwarded
    /// unchanged, including null.
    /// </summary>
    public async Task<GetTopRiskyRepositoriesResponse> Handle(
        GetTopRiskyRepositoriesByConnectionQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var repositories = await _topRiskyRepositoriesCache.GetForConnection(
                request.ServiceId, request.Count, cancellationToken);

            return new GetTopRiskyRepositoriesResponse
            {
                Result = HandlerResponse.ResultType.Success,
                TopRiskyRepositories = repositories
            };
        }
        catch (Exception ex)
        {
            // The exception details stay in the log; the response message below carries no
            // exception text.
            _logger.LogError(ex,
                "Error while building the top-risky repositories response for connection {ServiceId}.",
                request.ServiceId);

            return new GetTopRiskyRepositoriesResponse
            {
                Result = HandlerResponse.ResultType.InternalError,
                ResponseMessage = "An error occurred while building the top-risky repositories response."
            };
        }
    }
}
