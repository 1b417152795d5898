namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// The repository a job scans.
/// </summary>
public sealed class JobRepositoryDto
{
    public required string RepositoryId { get; init; }

    public string? RepositoryName { get; init; }

    public string? RepositoryType { get; init; }

    public string? RepositoryUrl { get; init; }

    public string? RepositoryReference { get; init; }

    /// <summary>
    /// Organization, else connection host.
    /// </summary>
    public string? RepositoryMetadata { get; init; }
}
