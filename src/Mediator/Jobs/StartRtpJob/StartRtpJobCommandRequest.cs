using MediatR;
using jalridex.mdss.eventbus.common;
using Jalridex.Mddso.Api.Dtos.Jobs;

namespace Jalridex.Mddso.Api.Mediator.Jobs.StartRtpJob;

/// <summary>
/// Represents the request for starting a real-time scanning job.
/// </summary>
public sealed class StartRtpJobCommandRequest : IRequest<StartRtpJobCommandResponse>
{
    /// <summary>
    /// Holds the targets, workflow, name and priority for the job.
    /// </summary>
    public required StartRtpJobDto Dto
    {
        get;
        init;
    }
    /// <summary>
    /// Passed unchanged to every per-repository enablement request.
    /// </summary>
    public required UserInfo UserInfo
    {
        get;
        init;
    }
}
