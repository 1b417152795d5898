/*
 * Carries the input for enabling real-time scanning on one repository of a storage; MediatR routes
 * it to the handler that returns EnableRealTimeScanningResponse.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.RTP.Enable;

public class EnableRealTimeScanningRequest : IRequest<EnableRealTimeScanningResponse>
{
    public required string StorageId { get; init; }

    public required string RepositoryId { get; init; }

    public required string RepositoryName { get; init; }

    public string? Connection { get; init; }

    public required string WorkflowId { get; init; }

    public required UserInfo UserInfo { get; init; }

    /// <summary>
    /// Left null to keep the events' default message priority.
    /// </summary>
    public MessagePriority? Priority { get; init; }

    public string? Name { get; init; }
}
