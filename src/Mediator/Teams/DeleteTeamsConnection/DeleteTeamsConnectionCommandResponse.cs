/*
 * Delete outcome that carries back the requested connection id.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.DeleteTeamsConnection;

public class DeleteTeamsConnectionCommandResponse : HandlerResponse
{
    public required string TeamsId { get; init; }
}
