/*
 * Outcome of an add, with only the shared HandlerResponse result and message fields.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.AddTeamsConnection;

public sealed class AddTeamsConnectionCommandResponse : HandlerResponse
{
}
