/*
 * Logout result carrying only the shared handler response fields.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Users.LogoutUser;

public class LogoutUserCommandResponse : HandlerResponse
{
}
