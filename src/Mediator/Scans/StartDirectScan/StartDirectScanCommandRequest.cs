using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Mediator.Scans.StartScan;

namespace Jalridex.Mddso.Api.Mediator.Scans.StartDirectScan;

public class StartDirectScanCommandRequest : IRequest<StartScanCommandResponse>
{
    /// <summary>
    /// Uploaded files of one scan request (each will be a single finding)
    /// </summary>
    public required IEnumerable<StartDirectScanCommandRequestFileInfo> Files { get; init; }

    public string? Metadata { get; init; }
    
    /// <summary>
    /// When set and not blank, this is trimmed and used both as the scan name and as the repository
    /// name.
    /// </summary>
    public string? JobName { get; init; }
    /// <summary>
    /// Equal to the default workflow constant, this makes a temporary workflow instead of looking
    /// up a stored one.
    /// </summary>
    public required string WorkflowId { get; init; }

    public required UserInfo UserInfo { get; init; }
}
