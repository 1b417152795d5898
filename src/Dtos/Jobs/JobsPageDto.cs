namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// One page of jobs: schedules first, then executed scans.
/// </summary>
public sealed class JobsPageDto
{
    public int Page { get; init; }

    public int PageSize { get; init; }

    /// <summary>
    /// All matching jobs, not only those on this page.
    /// </summary>
    public int TotalCount { get; init; }

    public bool HasMoreItems { get; init; }

    public IReadOnlyList<JobDto> Jobs { get; init; } = [];
}
