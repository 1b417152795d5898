/*
 * Token refresh result: the shared handler response fields plus a JWT.
 */
using MediatR;
using Jalridex.Mddso.Api.Authentication.Models;

namespace Jalridex.Mddso.Api.Mediator.Users.RefreshToken;

public class RefreshUserTokenCommandResponse : HandlerResponse
{
    public JwtToken JwtToken { get; init; }
}
