/*
 * MediatR request carrying a required access token, answered with RefreshUserTokenCommandResponse.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.RefreshToken;

public record RefreshUserTokenCommandRequest : IRequest<RefreshUserTokenCommandResponse>
{
    public required string AccessToken { get; init; }
}
