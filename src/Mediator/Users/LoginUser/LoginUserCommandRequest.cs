/*
 * Immutable MediatR request holding a required username and password, answered with
 * LoginUserCommandResponse.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.LoginUser;

public record LoginUserCommandRequest : IRequest<LoginUserCommandResponse>
{
    public required string Username { get; init; }
    public required string Password { get; init; }
}
