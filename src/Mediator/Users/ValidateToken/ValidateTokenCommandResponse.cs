/*
 * Carries only the inherited result, key and message that the token-validation handler sets.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.ValidateToken;

public class ValidateTokenCommandResponse : HandlerResponse
{
}
