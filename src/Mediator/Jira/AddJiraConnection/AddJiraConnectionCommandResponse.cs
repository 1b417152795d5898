/*
 * Response returned by the add-Jira-connection handler; it adds no members beyond HandlerResponse.
 */
using static Mddso.Common.Data.Enums.DataConstants.MessageConstants;

namespace Jalridex.Mddso.Api.Mediator.Jira.AddJiraConnection
{
    public class AddJiraConnectionCommandResponse : HandlerResponse
    {
        public AddJiraConnectionCommandResponse() { }
    }
}
