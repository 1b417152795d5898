/*
 * Defines the delete command, a list of scan ids plus the requesting user, and its response, which
 * adds no fields.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Core;
using jalridex.mdss.eventbus.common;

namespace Jalridex.Mddso.Api.Mediator.Scans.DeleteScans;

public class DeleteScansCommandRequest : IRequest<DeleteScansCommandResponse>
{
    public required List<string> ScanIds { get; init; }
    public required UserInfo UserInfo { get; init; }
}

public class DeleteScansCommandResponse : HandlerResponse;
