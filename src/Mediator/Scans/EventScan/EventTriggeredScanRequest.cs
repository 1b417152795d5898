/*
 * Carries one webhook call to the event scan handler: the target workflow and service IDs, the raw
 * body and header, and the calling user.
 */
using MediatR;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.EventScan;

public class EventTriggeredScanRequest : IRequest<EventTriggeredScanResponse>
{
    public required string WorkflowId { get; init; }
    public required string ServiceId { get; init; }
    public required string HttpPostBody { get; init; }
    public required string HttpPostHeader { get; init; }
    public required UserInfo  UserInfo { get; init; }
}
