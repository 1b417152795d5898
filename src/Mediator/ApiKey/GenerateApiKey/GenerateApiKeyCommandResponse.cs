/*
 * Holds the generation result. ApiKey carries the token only on Success and stays null on failure.
 */
namespace Jalridex.Mddso.Api.Mediator.ApiKey.GenerateApiKey;

public class GenerateApiKeyCommandResponse : HandlerResponse
{
    public string? ApiKey { get; init; }

    public required ResultType Result { get; init; }

    public enum ResultType
    {
        Success,
        FailedGenerateApiKey
    }
}
