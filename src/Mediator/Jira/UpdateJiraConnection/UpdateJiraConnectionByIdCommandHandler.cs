/*
 * Updates a stored Jira connection after three checks in order: the record exists, the submitted
 * settings pass validation and a live connection test, and GetDuplicate finds no match for this id
 * with the new name and addresses. A validation failure throws ArgumentException or
 * InvalidOperationException, which becomes an Error response carrying the exception message. The
 * rebuilt entity keeps the id, tenant and creation time from the stored record and takes the
 * remaining fields from the validated settings, with fallbacks for username and API key.
 */
using MediatR;
using Mddso.Common.Data.Repositories;
using Jalridex.Mddso.Api.Helpers;

namespace Jalridex.Mddso.Api.Mediator.Jira.UpdateJiraConnection;

public class UpdateJiraConnectionByIdCommandHandler : IRequestHandler<UpdateJiraConnectionByIdCommandRequest, UpdateJiraByIdCommandResponse>
{
    private readonly IJiraRepository _jiraRepository;
    private readonly IJiraApiHelper _jiraApiHelper;

    public UpdateJiraConnectionByIdCommandHandler(
        IJiraRepository jiraRepository,
        IJiraApiHelper jiraApiHelper)
    {
        _jiraRepository = jiraRepository;
        _jiraApiHelper = jiraApiHelper;
    }

    public async Task<UpdateJiraByIdCommandResponse> Handle(UpdateJiraConnectionByIdCommandRequest request, CancellationToken cancellationToken)
    {
        var existingJira = await _jiraRepository.GetById(request.JiraId, cancellationToken);
        if (existingJira == null)
        {
            return new UpdateJiraByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseKey = "REST_API_MSG_JIRA_NOT_FOUND",
                ResponseMessage = "Jira connection not found."
            };
        }

        // Declared outside the try so the validated settings stay in scope after the catch, which
        // returns on failure.
        ValidatedJiraDto jiraDto;
        try
        {
            jiraDto = SettingsHelper.ValidateJiraDto(request.JiraDto);

            // Contacts the remote service before anything is written; invalid settings and refused
            // credentials are answered as an error.
            await SettingsHelper.ValidateJiraConnectionAsync(_jiraApiHelper, jiraDto, cancellationToken);
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            return new UpdateJiraByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = ex.Message
            };
        }

        // Runs only after validation succeeds, so the duplicate check uses the values returned by
        // ValidateJiraDto rather than the raw request.
        var duplicate = await _jiraRepository.GetDuplicate(request.JiraId, jiraDto.Name, jiraDto.BaseAddress, jiraDto.ProductAddress, cancellationToken);
        if (duplicate != null)
        {
            return new UpdateJiraByIdCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_JIRA_CONFIG_ALREADY_EXISTS",
                ResponseMessage = "A Jira configuration with the same name or base/product URL already exists."
            };
        }

        // A null, empty or whitespace username, such as "  ", keeps the stored one. The ApiKey is
        // replaced only when ApiKeyChanged is true, so settings sent with ApiKeyChanged false keep
        // the stored key whatever ApiKey holds. LastUpdated is set to the current UTC time.
        global::Mddso.Common.Data.Entities.Jira jiraEntity = new()
        {
            Id = existingJira.Id,
            Name = jiraDto.Name,
            Username = string.IsNullOrWhiteSpace(jiraDto.Username) ? existingJira.Username : jiraDto.Username!,
            ApiKey = jiraDto.ApiKeyChanged ? jiraDto.ApiKey! : existingJira.ApiKey,
            BaseAddress = jiraDto.BaseAddress,
            ProductAddress = jiraDto.ProductAddress,
            TenantId = existingJira.TenantId,
            CreatedAt = existingJira.CreatedAt,
            LastUpdated = DateTime.UtcNow
        };

        await _jiraRepository.Update(jiraEntity, cancellationToken);

        return new UpdateJiraByIdCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_JIRA_CONFIG_UPDATED_SUCCESS",
            ResponseMessage = "Jira configuration updated successfully."
        };
    }
}
