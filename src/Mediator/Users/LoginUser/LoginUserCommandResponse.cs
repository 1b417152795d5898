/*
 * Login result: the shared response fields plus the issued JWT, left unset on errors.
 */
using MediatR;
using Jalridex.Mddso.Api.Authentication.Models;

namespace Jalridex.Mddso.Api.Mediator.Users.LoginUser;

public class LoginUserCommandResponse : HandlerResponse
{
    public JwtToken JwtToken { get; init; }
}
