/*
 * Produces a new random API key without storing it. Handle asks SecureToken for a token of length
 * ValidationConstants.ApiKeyLength. Since no asynchronous work is done, it wraps the result in an
 * already completed task.
 */
using System.Data.Common;
using MediatR;
using jalridex.mdcs.common;
using Jalridex.Mddso.Api.Constants;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;

public class GenerateApiKeyCommandHandler : IRequestHandler<GenerateApiKeyCommandRequest, GenerateApiKeyCommandResponse>
{
    public Task<GenerateApiKeyCommandResponse> Handle(GenerateApiKeyCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var token = SecureToken.GenerateSecureToken(ValidationConstants.ApiKeyLength);

        // A null or empty token is reported as FailedGenerateApiKey with no ApiKey. Otherwise the
        // token is returned to the caller in ApiKey.
        return string.IsNullOrEmpty(token)
            ? Task.FromResult(new GenerateApiKeyCommandResponse
            {
                Result = GenerateApiKeyCommandResponse.ResultType.FailedGenerateApiKey,
                ResponseKey = "REST_API_MSG_FAILED_TO_GENERATE_API_KEY",
                ResponseMessage = "Failed to generate API Key. Please try again"
            })
            : Task.FromResult(new GenerateApiKeyCommandResponse
            {
                Result = GenerateApiKeyCommandResponse.ResultType.Success,
                ResponseKey = "REST_API_MSG_SUCCESS",
                ResponseMessage = "API Key was generated succesfully.",
                ApiKey = token
            });
    }
}
