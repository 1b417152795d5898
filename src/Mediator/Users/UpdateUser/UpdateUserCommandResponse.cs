/*
 * Carries only the inherited result, key and message that the update handler sets.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.UpdateUser;

public class UpdateUserCommandResponse : HandlerResponse
{
}
