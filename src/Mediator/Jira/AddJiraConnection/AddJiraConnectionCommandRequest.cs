/*
 * MediatR request carrying the Jira connection details that the add-connection handler validates
 * and stores.
 */
using Jalridex.Mddso.Api.Dtos.Settings;
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jira.AddJiraConnection
{
    public class AddJiraConnectionCommandRequest : IRequest<AddJiraConnectionCommandResponse>
    {
        public required JiraDto JiraDto { get; init; }
    }
}
