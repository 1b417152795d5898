/*
 * Deletes a stored Jira connection by id and returns a response that always echoes the requested
 * id. It loads the connection first, then asks the workflow repository whether the id is in use,
 * and deletes only when the record exists and is unused. The order of checks decides the outcome:
 * a missing record yields NotFound before the usage check runs, and a record in use yields Error
 * without calling Delete.
 */
using MediatR;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Jira.DeleteJiraConnection;

public class DeleteJiraConnectionByIdCommandHandler : IRequestHandler<DeleteJiraConnectionByIdCommandRequest, DeleteJiraConnectionByIdCommandResponse> 
{
    private readonly IJiraRepository _jiraRepository;
    private readonly IWorkflowRepository _workflowRepository;

    public DeleteJiraConnectionByIdCommandHandler(IJiraRepository jiraRepository, IWorkflowRepository workflowRepository)
    {
        _jiraRepository = jiraRepository;
        _workflowRepository = workflowRepository;
    }

    public async Task<DeleteJiraConnectionByIdCommandResponse> Handle(DeleteJiraConnectionByIdCommandRequest request, CancellationToken cancellationToken)
    {    
        var existing = await _jiraRepository.GetById(request.JiraId, cancellationToken);
        if (existing == null)
        {
            return new DeleteJiraConnectionByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                JiraId = request.JiraId,
                ResponseMessage = "Jira connection not found."
            };
        }

        // Deletion is refused while IsJiraIdInUse reports the id, so a workflow never loses a
        // connection it refers to.
        var inUse = await _workflowRepository.IsJiraIdInUse(request.JiraId, cancellationToken);
        if (inUse)
        {
            return new DeleteJiraConnectionByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                JiraId = request.JiraId,
                ResponseMessage = "Jira connection is currently in use by a workflow and cannot be deleted."
            };
        }

        await _jiraRepository.Delete(request.JiraId, cancellationToken);

        return new DeleteJiraConnectionByIdCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            JiraId = request.JiraId,
            ResponseMessage = "Jira connection successfully deleted."
        };
    }
}
