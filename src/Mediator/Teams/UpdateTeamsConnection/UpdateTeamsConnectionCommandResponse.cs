namespace Jalridex.Mddso.Api.Mediator.Teams.UpdateTeamsConnection;

/// <summary>
/// Represents the response for the update Teams connection command.
/// </summary>
public class UpdateTeamsConnectionCommandResponse : HandlerResponse
{
}
