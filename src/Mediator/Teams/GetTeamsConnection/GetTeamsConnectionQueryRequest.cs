/*
 * Query input naming the id of the Teams connection to fetch.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnection;

public class GetTeamsConnectionQueryRequest : IRequest<GetTeamsConnectionQueryResponse>
{
    public required string TeamsId { get; init; }
}
