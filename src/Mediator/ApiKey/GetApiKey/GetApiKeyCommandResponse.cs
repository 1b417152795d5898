/*
 * Holds the outcome of reading a user's key. DecryptedApiKey holds the plain key and is set only
 * when Result is Success.
 */
using System.Text.Json.Serialization;

namespace Jalridex.Mddso.Api.Mediator.ApiKey.GetApiKey;

public class GetApiKeyCommandResponse : HandlerResponse
{
    public string? DecryptedApiKey { get; init; }

    public required ResultType Result { get; init; }

    public enum ResultType
    {
        Success,
        InvalidUserId,
        ApiKeyNotFound
    }
}
