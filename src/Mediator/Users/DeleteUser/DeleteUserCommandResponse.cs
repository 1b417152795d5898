/*
 * Delete-user result carrying only the shared handler result, key and message.
 */
namespace Jalridex.Mddso.Api.Mediator.Users.DeleteUser;

public class DeleteUserCommandResponse : HandlerResponse;
