/*
 * Pairs the target connection id, empty by default, with the required settings to validate and
 * apply.
 */
using MediatR;
using Jalridex.Mddso.Api.Dtos.Settings;

namespace Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;

public class UpdateJiraConnectionByIdCommandRequest : IRequest<UpdateJiraByIdCommandResponse>
{
    public string JiraId { get; init; } = string.Empty;

    public required JiraDto JiraDto { get; init; }
}
