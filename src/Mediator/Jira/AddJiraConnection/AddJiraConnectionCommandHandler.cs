/*
 * Creates a new Jira connection record after a chain of checks. Each required text field of the
 * request DTO must be non-blank. The assembled entity must then pass IsJiraConnectionValid, and
 * CheckExistingJiraConnection must return no message. Only then is the entity stored through the
 * repository. Every failure returns an Error response with its own message and ends the chain, so
 * the first failing check decides the message.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Mddso.Common.Data.Entities;
using Jalridex.Mddso.Api.Helpers;
using Mddso.Common.Data.Repositories;

namespace Jalridex.Mddso.Api.Mediator.Jira.AddJiraConnection
{
    public class AddJiraConnectionCommandHandler :
        IRequestHandler<AddJiraConnectionCommandRequest, AddJiraConnectionCommandResponse>
    {
        private readonly IJiraRepository _jiraRepository;
        private readonly IJiraApiHelper _jiraApiHelper;

        public AddJiraConnectionCommandHandler(IJiraRepository jiraRepository, IJiraApiHelper jiraApiHelper)
        {
            _jiraRepository = jiraRepository;
            _jiraApiHelper = jiraApiHelper;
        }

        public async Task<AddJiraConnectionCommandResponse> Handle(AddJiraConnectionCommandRequest request, CancellationToken cancellationToken)
        {
            // Cancellation is checked once here; the validation steps below do not check it again,
            // and only the awaited calls receive the token.
            cancellationToken.ThrowIfCancellationRequested();

            // Validate required fields
            if (string.IsNullOrWhiteSpace(request.JiraDto.Name))
            {
                // IsNullOrWhiteSpace treats null, empty and spaces-only alike, so a Name of "   "
                // fails here. With several blank fields, only the first in the order Name, ApiKey,
                // BaseAddress, ProductAddress, Username is reported.
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Jira name is required."
                };
            }

            if (string.IsNullOrWhiteSpace(request.JiraDto.ApiKey))
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Jira API key is required."
                };
            }

            if (string.IsNullOrWhiteSpace(request.JiraDto.BaseAddress))
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Jira base address is required."
                };
            }

            if (string.IsNullOrWhiteSpace(request.JiraDto.ProductAddress))
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Jira product address is required."
                };
            }

            if (string.IsNullOrWhiteSpace(request.JiraDto.Username))
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Jira username is required."
                };
            }

            // global:: makes Mddso resolve from the root namespace rather than to the enclosing
            // Jalridex.Mddso. A bare Jira here would name the enclosing namespace, not the entity.
            var jira = new global::Mddso.Common.Data.Entities.Jira
            {
                // A fresh GUID string id is assigned before the checks, so both helper calls see
                // an entity with a new id that is not yet stored.
                Id = Guid.NewGuid().ToString(),
                Name = request.JiraDto.Name,
                ApiKey = request.JiraDto.ApiKey,
                BaseAddress = request.JiraDto.BaseAddress,
                ProductAddress = request.JiraDto.ProductAddress,
                Username = request.JiraDto.Username,
            };

            var isValidConnection = await _jiraApiHelper.IsJiraConnectionValid(jira, cancellationToken);
            if (!isValidConnection)
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = "Invalid Jira connection."
                };
            }

            // A non-null string is taken as the failure reason and passed on as the response
            // message; null means no conflict.
            var validationResult = await _jiraApiHelper.CheckExistingJiraConnection(jira, cancellationToken);
            if (validationResult != null)
            {
                return new AddJiraConnectionCommandResponse
                {
                    Result = HandlerResponse.ResultType.Error,
                    ResponseMessage = validationResult
                };
            }


            // Reached only after every check passes; success is returned once Create completes.
            await _jiraRepository.Create(jira, cancellationToken);

            // ResponseKey is set only on this success path, while the error responses carry just a
            // message.
            return new AddJiraConnectionCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "Successful request",
            };
        }
    }
}
