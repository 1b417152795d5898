namespace Jalridex.Mddso.Api.Mediator;

/// <summary>
/// Response keys handlers put in <see cref="HandlerResponse.ResponseKey"/> so clients can show a
/// localised text for the outcome.
/// </summary>
public static class ResponseKeys
{
    public const string Success = "REST_API_MSG_SUCCESS";

    /// <summary>
    /// The request itself was wrong (missing or invalid values).
    /// </summary>
    public const string BadRequest = "REST_API_MSG_BAD_REQUEST";

    public const string InternalServerError = "REST_API_MSG_AN_ERROR_OCCURRED";
}
