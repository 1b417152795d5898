/*
 * Turns an incoming workflow DTO into an entity with a newly generated ObjectId and the requesting
 * user's id, validates it, then stores it through the repository. Handle wraps this work in a
 * try/catch, so any exception becomes an Error response with an empty WorkflowId instead of
 * propagating. A failed validation returns Error with the generated id and the validator's
 * message. A false return from the repository returns Error with an empty id.
 */
namespace Jalridex.Mddso.Api.Mediator.Workflows.CreateWorkflow;

using MediatR;

using Microsoft.Extensions.Logging;

using Dtos.Workflow;

using global::Mddso.Common.Data.Repositories;
using Validators;

public class CreateWorkflowCommandHandler : IRequestHandler<CreateWorkflowCommandRequest, CreateWorkflowCommandResponse>
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IWorkflowValidator _validator;
    private readonly ILogger<CreateWorkflowCommandHandler> _logger;

    public CreateWorkflowCommandHandler(
        IWorkflowRepository workflowRepository,
        IWorkflowValidator workflowValidator,
        ILogger<CreateWorkflowCommandHandler> logger)
    {
        _workflowRepository = workflowRepository;
        _validator = workflowValidator;
        _logger = logger;
    }

    /// <summary>
    /// Catches exceptions thrown while CreateWorkflow runs, including those raised after its
    /// awaits, and logs them here.
    /// </summary>
    public async Task<CreateWorkflowCommandResponse> Handle(CreateWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        // Read outside the try so the catch block can name the workflow in its log entry.
        var addWorkflowDto = request.AddWorkflowDto;

        try
        {
            return await CreateWorkflow(request, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.LogError(
                e,
                "Failed to create workflow {WorkflowName}",
                addWorkflowDto.Name);
            // This also catches OperationCanceledException, so a cancelled request is reported as
            // an ordinary Error, not rethrown.
            return new CreateWorkflowCommandResponse
            {
                WorkflowId = string.Empty,
                Result = HandlerResponse.ResultType.Error
            };
        }
    }

    private async Task<CreateWorkflowCommandResponse> CreateWorkflow(CreateWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        var addWorkflowDto = request.AddWorkflowDto;

        // The id is generated before validation. An invalid workflow's response therefore carries
        // an id that was never stored.
        var dbWorkflow = addWorkflowDto.ToWorkflow(MongoDB.Bson.ObjectId.GenerateNewId().ToString(), request.UserInfo.UserId);
        var result = await _validator.ValidateWorkflow(dbWorkflow, cancellationToken);
        if (!result.IsValid)
        {
            return new CreateWorkflowCommandResponse
            {
                WorkflowId = dbWorkflow.Id,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to validate workflow: " + result.ErrorMessage,
            };
        }

        // A false return is handled here. Exceptions thrown by Create go to the catch in Handle
        // instead.
        var createSuccess = await _workflowRepository.Create(dbWorkflow, cancellationToken);
        if (!createSuccess)
        {
            _logger.LogError("{ErrMsg} Workflow Name: {WorkflowName}", "Unable to add workflow.", dbWorkflow.Name);
            return new CreateWorkflowCommandResponse
            {
                WorkflowId = string.Empty,
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = "Unable to add workflow."
            };
        }

        return new CreateWorkflowCommandResponse
        {
            WorkflowId = dbWorkflow.Id,
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Workflow created successfully."
        };
    }
}
