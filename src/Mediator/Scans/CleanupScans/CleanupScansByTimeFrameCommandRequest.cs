/*
 * Defines the cleanup command, which carries the time frame and the user written to the audit log,
 * and a response that adds deleted and found counts to the handler result.
 */
using MediatR;
using Mddso.Common.Models;
using Jalridex.Mddso.Api.Dtos.Core;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.CleanupScans;

public class CleanupScansByTimeFrameCommandRequest : IRequest<CleanupScansByTimeFrameCommandResponse>
{
    public required TimeFrame TimeFrame { get; init; }
    public required UserInfo UserInfo { get; init; }
}

public class CleanupScansByTimeFrameCommandResponse : HandlerResponse
{
    public int DeletedScansCount { get; set; }
    public int TotalScansFound { get; set; }
}
