/*
 * Query result; Teams is set only on Success and is null otherwise.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnection;

public sealed class GetTeamsConnectionQueryResponse : HandlerResponse
{
    public global::Mddso.Common.Data.Entities.Teams Teams { get; init; } = null!;
}
