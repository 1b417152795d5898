using MediatR;
using Jalridex.Mddso.Api.Dtos.Jobs;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartJob;

/// <summary>
/// Request model for starting a job with one or more targets.
/// </summary>
public sealed class StartJobCommandRequest : IRequest<StartJobCommandResponse>
{
    /// <summary>
    /// Holds the job name, workflow, priority, reference mode and the target list.
    /// </summary>
    public required StartJobDto Dto { get; init; }

    /// <summary>
    /// Passed unchanged to every StartScan request the job issues.
    /// </summary>
    public required UserInfo UserInfo { get; init; }
}
