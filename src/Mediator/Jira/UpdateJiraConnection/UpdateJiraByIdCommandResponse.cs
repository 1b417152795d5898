/*
 * Adds nothing to the common result fields returned by the update handler.
 */
namespace Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;

public class UpdateJiraByIdCommandResponse : HandlerResponse { }
