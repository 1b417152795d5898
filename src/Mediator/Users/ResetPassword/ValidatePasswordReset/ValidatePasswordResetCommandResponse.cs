/*
 * Adds nothing to HandlerResponse; the handler sets only its inherited Result.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.ResetPassword.ValidatePasswordReset;

public class ValidatePasswordResetCommandResponse : HandlerResponse
{
    
}
