namespace Jalridex.Mddso.Api.Dtos.Jobs;

/// <summary>
/// Secrets found by a job.
/// </summary>
public sealed class JobSecretsCountsDto
{
    public int FilesWithSecrets { get; init; }
}
