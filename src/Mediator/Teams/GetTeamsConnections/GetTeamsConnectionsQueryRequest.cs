using MediatR;

namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnections;

/// <summary>
/// Represents a MediatR request to retrieve all Teams connections.
/// </summary>
public class GetTeamsConnectionsQueryRequest : IRequest<GetTeamsConnectionsQueryResponse>
{
}
