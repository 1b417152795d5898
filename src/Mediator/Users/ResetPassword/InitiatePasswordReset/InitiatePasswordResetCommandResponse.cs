/*
 * Carries only the shared result, key and message fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.InitiatePasswordReset;

public class InitiatePasswordResetCommandResponse : HandlerResponse
{
}
