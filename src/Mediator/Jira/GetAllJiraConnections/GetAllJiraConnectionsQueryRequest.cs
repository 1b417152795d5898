/*
 * Has no fields; sending it requests every stored connection.
 */
using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Jira.GetAllJiraConnections;

public class GetAllJiraConnectionsQueryRequest : IRequest<GetAllJiraConnectionsQueryResponse>
{
}
