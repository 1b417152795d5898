/*
 * Gateway exception with a fixed message key. Its message falls back to a default support text
 * when the given one is null or blank.
 */
namespace Jalridex.Mddso.Api.Exceptions;

internal sealed class UnableToRetrieveBuildVersionException : ApiGatewayException
{
    public UnableToRetrieveBuildVersionException(string? message = null)
    {
        Message = string.IsNullOrWhiteSpace(message)
            ? "Unable to retrieve the version due to an unknown issue. Please contact JALRIDEX support center."
            : message;
        MessageKey = "REST_API_MSG_UNABLE_TO_RETRIEVE_BUILD_VERSION";
    }
}
