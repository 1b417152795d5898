using Mddso.Common.Data.Entities;

namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnections;

/// <summary>
/// Represents the response for the get Teams connections query.
/// </summary>
public class GetTeamsConnectionsQueryResponse : HandlerResponse
{
    /// <summary>
    /// Gets the collection of Teams connections.
    /// </summary>
    public IEnumerable<global::Mddso.Common.Data.Entities.Teams> TeamsConnections { get; init; }
}
