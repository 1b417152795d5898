/*
 * Holds the outcome of adding an API key, next to the message key and text it inherits from
 * HandlerResponse.
 */
namespace Jalridex.Mddso.Api.Mediator.ApiKey.AddApiKey;

public class AddApiKeyCommandResponse : HandlerResponse
{
    internal ResultType Result { get; init; }

    internal enum ResultType
    {
        Success,
        FailedUserNotFound,
        FailedApiKeyAlreadyExists,
        FailedToAddApiKey
    }
}
