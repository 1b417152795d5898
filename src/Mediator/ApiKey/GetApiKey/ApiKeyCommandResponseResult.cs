namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey;

/// <summary>
/// Outcomes of an API key lookup (<see cref="GetApiKeyCommandResponse.ResultType"/>) under the
/// names the authentication handlers test: <see cref="Ok"/> means the key was found and decrypted.
/// </summary>
public static class ApiKeyCommandResponseResult
{
    public const GetApiKeyCommandResponse.ResultType Ok = GetApiKeyCommandResponse.ResultType.Success;

    public const GetApiKeyCommandResponse.ResultType InvalidUserId = GetApiKeyCommandResponse.ResultType.InvalidUserId;

    public const GetApiKeyCommandResponse.ResultType ApiKeyNotFound = GetApiKeyCommandResponse.ResultType.ApiKeyNotFound;
}
