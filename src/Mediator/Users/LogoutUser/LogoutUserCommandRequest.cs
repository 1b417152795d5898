/*
 * MediatR request carrying a required user id, answered with LogoutUserCommandResponse.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.LogoutUser;

public record LogoutUserCommandRequest : IRequest<LogoutUserCommandResponse>
{
    public required string UserId { get; init; }
}
