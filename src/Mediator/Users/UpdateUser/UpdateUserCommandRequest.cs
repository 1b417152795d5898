/*
 * MediatR request pairing the current user's id with update parameters, answered by an
 * UpdateUserCommandResponse.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Users;
using JetBrains.Annotations;

namespace Jalridex.Mddso.Api.Mediator.Users.UpdateUser;

[UsedImplicitly]
public record UpdateUserCommandRequest : IRequest<UpdateUserCommandResponse>
{
    /// <summary>
    /// Required init-only members must be set when the request is constructed.
    /// </summary>
    public required string CurrentUserId { get; init; }
    public required UpdateUserParameters UpdateUserParameters { get; init; }
}
