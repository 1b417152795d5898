/*
 * The reset result, together with the updated user on success.
 */
using Jalridex.Mddso.Api.Dtos.Users;

namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.UpdatePasswordReset;

public sealed class PasswordResetCommandResponse : HandlerResponse
{
    public required UserDto User { get; init; }
}
