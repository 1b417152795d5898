/*
 * Deletes a Teams connection by id after two guards: the connection must exist, and no workflow
 * may still reference it. The lookup, the workflow check and the delete run in that order, and
 * only a delete that reports success is written to the audit log under the requesting user. Each
 * response echoes the requested id with a NotFound, Error or Success result. Exceptions from the
 * repositories or the audit logger are not caught here and reach the caller.
 */
namespace Jalridex.Mddso.Api.Mediator.Teams.DeleteTeamsConnection;

public sealed class DeleteTeamsConnectionCommandHandler(
    ITeamsRepository teamsRepository,
    IWorkflowRepository workflowRepository,
    IAuditLogger auditLogger,
    ILogger<DeleteTeamsConnectionCommandHandler> logger)
    : IRequestHandler<DeleteTeamsConnectionCommandRequest, DeleteTeamsConnectionCommandResponse>
{
    public async Task<DeleteTeamsConnectionCommandResponse> Handle(
        DeleteTeamsConnectionCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        logger.LogInformation("Attempting to delete Teams connection with ID: {TeamsId}", request.TeamsId);

        // The fetched entity is kept so its name and id can still go into the audit message after
        // the row is gone.
        var teamsConnection = await teamsRepository.GetById(request.TeamsId, cancellationToken);

        if (teamsConnection is null)
        {
            logger.LogWarning("Teams connection with ID: {TeamsId} not found", request.TeamsId);
            return new DeleteTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                TeamsId = request.TeamsId,
                ResponseMessage = "Teams connection not found."
            };
        }

        logger.LogDebug("Teams connection found: {TeamsName} (ID: {TeamsId})", teamsConnection.Name,
            request.TeamsId);

        // While any workflow references the id, the request is refused with Error, and nothing is
        // deleted or audited.
        var isIdInUse = await workflowRepository.IsTeamsIdInUse(request.TeamsId, cancellationToken);
        if (isIdInUse)
        {
            logger.LogWarning(
                "Teams connection with ID: {TeamsId} is in use by workflows and cannot be deleted",
                request.TeamsId);
            return new DeleteTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                TeamsId = request.TeamsId,
                ResponseMessage = "Teams connection is currently in use by a workflow and cannot be deleted."
            };
        }

        logger.LogDebug("Teams connection with ID: {TeamsId} is not in use, proceeding with deletion",
            request.TeamsId);

        // A false result falls through to the Error response below, with no audit entry.
        var didDelete = await teamsRepository.Delete(request.TeamsId, cancellationToken);

        if (didDelete)
        {
            // The audit call is awaited before responding, so if it throws, the row is already
            // deleted but the caller gets an exception instead of Success.
            await auditLogger.Log(
                Microsoft.Extensions.Logging.LogLevel.Information,
                jalridex.mdss.core.infrastructure.LogType.TeamsConnectionDeleted,
                request.AuditUser,
                $"Deleted Teams connection with Name: {teamsConnection.Name} (ID: {teamsConnection.Id})",
                cancellationToken
            );

            logger.LogInformation("Successfully deleted Teams connection with ID: {TeamsId}", request.TeamsId);
            return new DeleteTeamsConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                TeamsId = request.TeamsId,
                ResponseMessage = "Teams connection successfully deleted."
            };
        }

        logger.LogError("Failed to delete Teams connection with ID: {TeamsId}", request.TeamsId);
        return new DeleteTeamsConnectionCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            TeamsId = request.TeamsId,
            ResponseMessage = "Failed to delete Teams connection."
        };
    }
}
