/*
 * Looks up one Teams connection by id and returns it with Success, or returns NotFound with a
 * message when the repository gives null; no validation or logging happens here.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.GetTeamsConnection;

public class GetTeamsConnectionQueryHandler(ITeamsRepository teamsRepository)
    : IRequestHandler<GetTeamsConnectionQueryRequest, GetTeamsConnectionQueryResponse>
{
    public async Task<GetTeamsConnectionQueryResponse> Handle(GetTeamsConnectionQueryRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var teamsConnection = await teamsRepository.GetById(request.TeamsId, cancellationToken);

        if (teamsConnection is not null)
        {
            return new GetTeamsConnectionQueryResponse()
            {
                Result = HandlerResponse.ResultType.Success,
                Teams = teamsConnection
            };
        }

        // On this path Teams keeps its null! default, so callers must check Result before reading
        // it.
        return new GetTeamsConnectionQueryResponse()
        {
            Result = HandlerResponse.ResultType.NotFound,
            ResponseMessage = "Teams connection not found."
        };
    }
}
