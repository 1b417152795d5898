using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdcs.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartJob;

/// <summary>
/// Response containing scan identifiers created by the job start request.
/// </summary>
public sealed class StartJobCommandResponse : HandlerResponse
{
    /// <summary>
    /// The handler always sets this to ScanNow.
    /// </summary>
    public JobTriggerType TriggerType { get; init; }

    /// <summary>
    /// Echoes the request priority; when the request has none, its default value is used.
    /// </summary>
    public MessagePriority Priority { get; init; }

    /// <summary>Scan identifiers created by this job. Empty when the job did not start any scans.</summary>
    public IReadOnlyList<string> JobIds { get; init; } = Array.Empty<string>();

    /// <summary>Repository identifiers whose scans failed to start. Empty when every target succeeded.</summary>
    public IReadOnlyList<string> FailedRepositories { get; init; } = Array.Empty<string>();
}
