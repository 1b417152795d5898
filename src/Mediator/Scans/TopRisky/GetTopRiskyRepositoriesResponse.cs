using Mddso.Core.Common.Dtos;

namespace Jalridex.Mddso.Api.Mediator.Scans.TopRisky;

/// <summary>
/// Response model for the top risky repositories leaderboard
/// </summary>
public sealed class GetTopRiskyRepositoriesResponse : HandlerResponse
{
    /// <summary>
    /// Defaults to an empty list, so error responses never carry a null leaderboard.
    /// </summary>
    public IReadOnlyList<TopRiskyRepositoryDto> TopRiskyRepositories { get; init; } = [];
}
